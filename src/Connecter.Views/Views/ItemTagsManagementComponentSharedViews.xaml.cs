/*
 * A popup that closes itself on Escape or on a mouse press anywhere in its window outside its own
 * area. When it opens, it finds a window and subscribes to that window's PreviewMouseDown. When it
 * closes, it unsubscribes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using sybelio.Presentation.WPF;

namespace Connecter.Views {

  //	Need to manage behavior of Popup in a non-topmost popup, because when "PlacementTarget" element
  //	is inside a Ribbon popup (e.g.: BackstageTabItem), the Popup is opened, but is directly closed
  //	and this solves this issue.


  public class IndependentPopupContextMenu : NonTopmostPopup {

    private Window mWindow;

    public bool PropagateMouseEventsOnClose { get; set; }

    public IndependentPopupContextMenu() {
      PropagateMouseEventsOnClose = true;
    }

    private Window GetWindow() {
      // The window is the placement target itself, else the nearest Window above it in the visual
      // tree, else the application's main window.
      var window = (PlacementTarget is Window) ? (Window)PlacementTarget : VisualTreeUtil.FindParent<Window>(PlacementTarget);
      if (window == null) {
        window = Application.Current.MainWindow;
      }
      return window;
    }

    protected override void OnOpened(EventArgs e) {
      base.OnOpened(e);
      mWindow = GetWindow();
      HookToEventHandlers();
    }

    private void HookToEventHandlers() {
      // Passing true also delivers presses that other handlers already marked handled, so such
      // clicks still close the popup.
      mWindow.AddHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnWindowPreviewMouseDownEventHandler), true);
    }

    private void UnhookFromEventHandlers() {
      mWindow.RemoveHandler(PreviewMouseDownEvent, new MouseButtonEventHandler(OnWindowPreviewMouseDownEventHandler));
    }

    protected override void OnClosed(EventArgs e) {
      base.OnClosed(e);
      UnhookFromEventHandlers();
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e) {
      base.OnPreviewKeyDown(e);
      if (e.Key == Key.Escape) {
        IsOpen = false;
      }
    }

    private void OnWindowPreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e) {
      if (IsOpen) {
        if (!IsMouseOver) {
          IsOpen = false;
          // PropagateMouseEventsOnClose defaults to true. Setting it false consumes the closing
          // click, so the element under the mouse does not react to it.
          if (!PropagateMouseEventsOnClose) {
            e.Handled = true;
          }
        }
      }
    }

  }
}
