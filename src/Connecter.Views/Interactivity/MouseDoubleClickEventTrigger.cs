using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Connecter.Interactivity
{
  /// <summary>
  /// Триггер, срабатывающий при двойном щелчке левой кнопкой мыши.
  /// </summary>
  public class MouseDoubleClickEventTrigger : TriggerBase<UIElement>
  {
    /// <summary>
    /// Конструктор.
    /// </summary>
    public MouseDoubleClickEventTrigger()
    {
    }

    /// <summary>
    /// Вызывается, когда триггер присоединен к объекту
    /// </summary>
    protected override void OnAttached()
    {
      base.OnAttached();
      // UIElement has no MouseDoubleClick event (Control does), so double-clicks are recognised
      // from the button-down click count.
      AssociatedObject.MouseLeftButtonDown += OnAssociatedObjectMouseLeftButtonDown;
    }

    /// <summary>
    /// Вызывается, когда триггер отделился от объекта
    /// </summary>
    protected override void OnDetaching()
    {
      base.OnDetaching();
      // Unsubscribing stops a detached element from still invoking actions.
      AssociatedObject.MouseLeftButtonDown -= OnAssociatedObjectMouseLeftButtonDown;
   }

    /// <summary>
    /// Обработка нажатия кнопки мыши
    /// </summary>
    /// <param name="sender">Инициатор события</param>
    /// <param name="e">Аргументы события</param>
    private void OnAssociatedObjectMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // ClickCount is 2 only for the second press within the system double-click time and
      // distance. A third quick press gives 3 and does not fire. The mouse arguments are passed on
      // as the action parameter.
      if (e.ClickCount == 2)
        InvokeActions(e);
    }
  }
}
