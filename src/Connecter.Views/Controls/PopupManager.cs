/*
 * Tracks which popups are open in each window and closes them in response to that window's input.
 * The first popup opened in a window attaches key, mouse-down and deactivation handlers to it, and
 * they are detached once the removal of its last tracked popup reports true. Escape force-closes
 * only the last popup in the window's list, a mouse-down closes popups from the end backward, and
 * deactivation force-closes every one still open.
 */
namespace Connecter.Controls
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Input;

  internal static class PopupManager
  {
    public static void PopupOpened(IPopup popup)
    {
      var window = GetWindow(popup);
      mPopupWindowMap.AddOrUpdate(popup, window);
      mWindowOpnenedPopupsMap.AddOrUpdate(window, popup);
      var isFirstPopupOfWindow = false;
      // Checked after adding, so a count of one means this popup is the window's only entry and
      // the handlers are attached once.
      mWindowOpnenedPopupsMap.OnValue(window, popups => { isFirstPopupOfWindow = popups.Count == 1; });
      if (isFirstPopupOfWindow)
      {
        HookToEventHandlers(window);
      }
    }

    public static void PopupClosed(IPopup popup)
    {
      Window window;
      // A popup with no recorded window is ignored, so an extra close call does nothing.
      if (mPopupWindowMap.TryGetValue(popup, out window))
      {
        mPopupWindowMap.Remove(popup);
        if (mWindowOpnenedPopupsMap.RemoveValueAndListIfEmtpy(window, popup))
        {
          UnhookFromEventHandlers(window);
        }
      }
    }

    private static readonly Dictionary<IPopup, Window> mPopupWindowMap = new Dictionary<IPopup, Window>();

    private static readonly DictionaryOfList<Window, IPopup> mWindowOpnenedPopupsMap =
      new DictionaryOfList<Window, IPopup>(skipDuplicateValues: false);

    private static Window GetWindow(IPopup popup)
    {
      // Falls back to the application's main window when the popup has no parent window.
      return ((DependencyObject)popup).FindParentWindow() ?? Application.Current.MainWindow;
    }

    private static void HookToEventHandlers(Window window)
    {
      Keyboard.AddPreviewKeyDownHandler(window, OnPreviewKeyDownEventHandler);
      // Passing true also delivers mouse-downs that child elements have already marked handled.
      window.AddHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnWindowPreviewMouseDownEventHandler), true);
      window.Deactivated += OnWindowDeactivatedEventHandler;
    }

    private static void UnhookFromEventHandlers(Window window)
    {
      Keyboard.RemovePreviewKeyDownHandler(window, OnPreviewKeyDownEventHandler);
      window.RemoveHandler(UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(OnWindowPreviewMouseDownEventHandler));
      window.Deactivated -= OnWindowDeactivatedEventHandler;
    }

    private static void OnWindowDeactivatedEventHandler(object sender, System.EventArgs e)
    {
      var window = (Window)sender;
      mWindowOpnenedPopupsMap.OnValue(window, popups =>
      {
        // The open popups are copied first, so closes that change the list cannot disturb the
        // loop.
        var openedPopups = popups.Where(p => p.IsOpen).ToArray();
        foreach (var popup in openedPopups)
        {
          popup.ForceClose();
        }
      });
    }

    private static void OnPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        var window = (Window)sender;
        mWindowOpnenedPopupsMap.OnValue(window, popups =>
        {
          var lastOpenedPopup = popups.LastOrDefault();
          if (lastOpenedPopup != null && lastOpenedPopup.CloseWithEscape)
          {
            lastOpenedPopup.ForceClose();
          }
        });
      }
    }

    private static void OnWindowPreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e)
    {
      var window = (Window)sender;
      mWindowOpnenedPopupsMap.OnValue(window, popups =>
      {
        // Walks from the last entry back. With A, B, C listed and the mouse over B, C is closed
        // and the loop stops at B, so A stays open.
        for (var i = popups.Count - 1; i > -1; i--)
        {
          var popup = popups[i];
          if (popup.IsMouseOver)
          {
            break;
          }

          // A close that succeeds on a popup not set to propagate marks the click handled and ends
          // the walk.
          if (popup.Close() && !popup.PropagateMouseEventsOnClose)
          {
            e.Handled = true;
            break;
          }
        }
      });
    }
  }
}
