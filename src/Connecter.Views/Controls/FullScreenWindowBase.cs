using Connecter.Views;
using System.Windows;
using System.Windows.Media;

namespace Connecter.Controls
{
    /// <summary>
    /// A borderless window that can be transparent. InitDimensions sizes it to the working area of
    /// the owner's screen.
    /// </summary>
    public class FullScreenWindowBase : WindowBase
    {
        public FullScreenWindowBase()
        {
            // Initialise properties.
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            // WPF allows transparency only with WindowStyle.None, which is set above.
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // NOTE TransparentBrush should not be used as window background for windows with Windows.AllowsTransparency=true
            //      http://msdn.microsoft.com/de-de/library/system.windows.window.allowstransparency%28v=vs.110%29.aspx
            //      ==> see https://connect.microsoft.com/VisualStudio/feedback/ViewFeedback.aspx?FeedbackID=94722&wa=wsignin1.0
            Background = Application.Current.TryFindResource("TransparentWindowBackgroundBrush") as SolidColorBrush;
        }

        public void InitDimensions()
        {
            // Get the current screen within which the application currently resides.
            var currentScreen = WpfScreen.GetScreenFrom(Owner);

            // The the working area of this screen.
            var workingArea = currentScreen.WorkingArea;

            // Use the working area's dimensions for this window.
            Width = workingArea.Width;
            Height = workingArea.Height;
        }
    }
}
