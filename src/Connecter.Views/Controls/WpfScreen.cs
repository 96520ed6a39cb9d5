using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Connecter.Controls
{
    /// <summary>
    /// A display screen with its areas in WPF device-independent units (written from
    /// FullScreenWindowBase, which sizes itself to the working area of its owner's screen).
    /// </summary>
    public class WpfScreen
    {
        private readonly Forms.Screen mScreen;

        private WpfScreen(Forms.Screen screen)
        {
            mScreen = screen;
        }

        /// <summary>
        /// The screen holding the largest part of the window.
        /// </summary>
        public static WpfScreen GetScreenFrom(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            return new WpfScreen(Forms.Screen.FromHandle(handle));
        }

        public Rect WorkingArea => GetRect(mScreen.WorkingArea);

        // Screen pixels to device-independent units at the system DPI.
        private static Rect GetRect(System.Drawing.Rectangle value)
        {
            using (var graphics = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero))
            {
                double toDipX = 96.0 / graphics.DpiX;
                double toDipY = 96.0 / graphics.DpiY;
                return new Rect(value.X * toDipX, value.Y * toDipY, value.Width * toDipX, value.Height * toDipY);
            }
        }
    }
}
