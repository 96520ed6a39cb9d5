/*
 * Two static drag-and-drop helpers. AutoScroll scrolls the first ScrollViewer inside a container
 * when the drag point is near the container's top or bottom edge. TreeViewDropFeedbackHelper
 * creates the feedback views shown during a drop. The general view binds one-way to properties of
 * the behaviour object passed in.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Connecter.Views;
using System.Windows.Data;

namespace Connecter.Interactivity
{
  /// <summary>
  /// Хелпер для прокрутки прокручиваемого содержимого во время перемещения объектов.
  /// </summary>
  static class DragDropAutoScrollHelper
  {
    private const double Tolerance = 10.0;
    private const double VerticalScrollOffset = 10.0;

    /// <summary>
    /// Автоматическая прокрутка.
    /// </summary>
    /// <param name="container">Контейнер с прокручиваемым содержимым.</param>
    /// <param name="e">Аргументы события.</param>
    public static void AutoScroll(FrameworkElement container, DragEventArgs e)
    {
      // The method returns without doing anything if the container has no ScrollViewer anywhere in
      // its visual tree.
      var scrollContentPresenter = GetFirstVisualChild<ScrollViewer>(container);
      if (scrollContentPresenter == null)
        return;

      var pos = e.GetPosition(container);

      // Example with ActualHeight 300: a pointer at Y 5 scrolls up 10 units, one at Y 295 (above
      // 290) scrolls down 10, and anything between leaves the offset alone. Each call moves the
      // offset by one step only.
      if (pos.Y < Tolerance)
        scrollContentPresenter.ScrollToVerticalOffset(scrollContentPresenter.VerticalOffset - VerticalScrollOffset);
      else if (pos.Y > container.ActualHeight - Tolerance)
        scrollContentPresenter.ScrollToVerticalOffset(scrollContentPresenter.VerticalOffset + VerticalScrollOffset);
    }

    /// <summary>
    /// The search is depth-first: it checks child i and then searches inside it before moving to
    /// child i+1. So a match deep under the first child wins over a direct match in the second
    /// child. It returns null for a null root or when nothing matches.
    /// </summary>
    private static T GetFirstVisualChild<T>(DependencyObject depObj)
        where T : DependencyObject
    {
      if (depObj != null)
      {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
          DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
          if (child != null && child is T)
            return (T)child;

          var childOfChild = GetFirstVisualChild<T>(child);
          if (childOfChild != null)
            return childOfChild;
        }
      }
      return null;
    }
  }

  /// <summary>
  /// Хелпер для перемещения  элементов в древовидных структурах.
  /// </summary>
  static class TreeViewDropFeedbackHelper
  {
    /// <summary>
    /// Создать общее отображение перемещаемых объектов.
    /// </summary>
    /// <param name="dragDropBehaviour">Объект, содержаший поведение при перемещении объектов.</param>
    /// <returns>Отображение перемещаемых объектов.</returns>
    public static FrameworkElement CreateGeneralDropFeedbackView(DependencyObject dragDropBehaviour)
    {
      var view = new GeneralDropFeedbackView();
      // Each binding is one-way and found by property name on dragDropBehaviour, so the view
      // follows changes to that source's properties.
      BindingOperations.SetBinding(view, GeneralDropFeedbackView.DropFeedbackIconProperty, new Binding { Path = new PropertyPath("DropFeedbackIcon"), Source = dragDropBehaviour, Mode = BindingMode.OneWay });
      BindingOperations.SetBinding(view, GeneralDropFeedbackView.DropFeedbackTextProperty, new Binding { Path = new PropertyPath("DropFeedbackText"), Source = dragDropBehaviour, Mode = BindingMode.OneWay });
      BindingOperations.SetBinding(view, GeneralDropFeedbackView.DropFeedbackOperationTextProperty, new Binding { Path = new PropertyPath("DropFeedbackOperationText"), Source = dragDropBehaviour, Mode = BindingMode.OneWay });
      return view;
    }

    public static FrameworkElement CreateGeneralDropFeedbackForInvalidDataView(DependencyObject dragDropBehaviour)
    {
      // The invalid-data view is created with no bindings set on it.
      return new GeneralDropFeedbackForInvalidDataView();
    }
  }
}
