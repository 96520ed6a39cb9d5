/*
 * Code-behind for the auto-assign previews window. Once loaded, it shifts the window upward
 * slightly after a short delay, and it lets the user drag the window by pressing the left mouse
 * button anywhere on it that passes the press through.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Connecter.Views.AutoAssignPreviews_v2
{
    /// <summary>
    /// Interaction logic for AutoAssignPreviewsWindow_v2.xaml
    /// </summary>
    public partial class AutoAssignPreviewsWindow_v2 : Controls.WindowBase
    {
        public AutoAssignPreviewsWindow_v2()
        {
            InitializeComponent();
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);
            // HACK to make window appear centered on owner.
            System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(0.01))
                .CaptureContext().WhenDone(() =>
                {
                    // Runs on the captured context about 10 ms after load and moves the window 20
                    // units up from where it was placed.
                    Top -= 20.0;
                });
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove is called inside the left-button-down handler, where the button it needs to
            // be held is pressed.
            DragMove();
        }
    }
}
