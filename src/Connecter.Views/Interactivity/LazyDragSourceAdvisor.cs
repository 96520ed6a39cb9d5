/*
 * A Freezable implementing IDragSourceAdvisor. Its settings are dependency properties, so they can
 * be set and bound in markup. The drag data is not stored: DragData builds it on each read from
 * DragSource's DataContext. Setting DragSource raises DragSourceChanged, and CreateInstanceCore
 * lets Freezable create copies.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Connecter.Controls;
using Connecter.Model;
using System.ComponentModel;
using System.Windows.Interactivity;

namespace Connecter.Interactivity
{
  /// <summary>
  /// Базовый класс для определения провайдера перемещаемых объектов.
  /// </summary>
  public class LazyDragSourceAdvisor : Freezable, IDragSourceAdvisor
  {
    public static readonly DependencyProperty DragSourceProperty = DependencyProperty.Register("DragSource", typeof(FrameworkElement), typeof(LazyDragSourceAdvisor), new PropertyMetadata(new PropertyChangedCallback(OnDragSourceChanged)));
    public FrameworkElement DragSource
    {
      get { return (FrameworkElement)GetValue(DragSourceProperty); }
      set { SetValue(DragSourceProperty, value); }
    }

    private static void OnDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var that = d as LazyDragSourceAdvisor;
      that.OnDragSourceChanged();
    }

    /// <summary>
    /// Each read calls GetDataObject again. A DataContext that does not implement
    /// IDataObjectProvider throws InvalidCastException, and a null DataContext becomes null and
    /// then throws NullReferenceException.
    /// </summary>
    public DataObject DragData => ((IDataObjectProvider)DragSource.DataContext).GetDataObject();

    /// <summary>
    /// By default every drag effect is allowed.
    /// </summary>
    public static readonly DependencyProperty SupportedEffectsProperty =
      DependencyProperty.Register("SupportedEffects", typeof(DragDropEffects), typeof(LazyDragSourceAdvisor), new PropertyMetadata(DragDropEffects.All));
    public DragDropEffects SupportedEffects
    {
      get { return (DragDropEffects)GetValue(SupportedEffectsProperty); }
      set { SetValue(SupportedEffectsProperty, value); }
    }

    /// <summary>
    /// No default is given, so this reads false until it is set.
    /// </summary>
    public static readonly DependencyProperty IsDragFeedbackSupportedProperty =
      DependencyProperty.Register("IsDragFeedbackSupported", typeof(bool), typeof(LazyDragSourceAdvisor));
    public bool IsDragFeedbackSupported
    {
      get { return (bool)GetValue(IsDragFeedbackSupportedProperty); }
      set { SetValue(IsDragFeedbackSupportedProperty, value); }
    }

    public static readonly DependencyProperty DragFeedbackProperty = DependencyProperty.Register("DragFeedback", typeof(FrameworkElement), typeof(LazyDragSourceAdvisor));
    public FrameworkElement DragFeedback
    {
      get { return (FrameworkElement)GetValue(DragFeedbackProperty); }
      set { SetValue(DragFeedbackProperty, value); }
    }

    /// <summary>
    /// Dragging is allowed by default.
    /// </summary>
    public static readonly DependencyProperty CanStartDragProperty = DependencyProperty.Register("CanStartDrag", typeof(bool), typeof(LazyDragSourceAdvisor), new PropertyMetadata(true));
    public bool CanStartDrag
    {
      get { return (bool)GetValue(CanStartDragProperty); }
      set { SetValue(CanStartDragProperty, value); }
    }

    public event EventHandler DragSourceChanged;

    public void FinishDrag(DragDropEffects resultEffects)
    {
    }

    /// <summary>
    /// Freezable uses this to create the blank instance it fills when cloning, so it must return
    /// this same type.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
      return new LazyDragSourceAdvisor();
    }

    protected virtual void OnDragSourceChanged()
    {
      // With no subscribers the event is simply not raised.
      if (DragSourceChanged != null)
        DragSourceChanged(this, EventArgs.Empty);
    }
  }
}
