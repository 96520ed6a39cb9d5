// Stand-in for OpenTK.GLControl (the WinForms control of OpenTK that owns a GL context).
// Only what the callers use: construction with a GraphicsMode, MakeCurrent, Context and Dispose.
// The context is made on a hidden OpenTK window, as the control would make it on its own handle.
using System.Windows.Forms;
using OpenTK.Graphics;

namespace OpenTK
{
    public class GLControl : UserControl
    {
        private NativeWindow mWindow;
        private GraphicsContext mContext;

        public GLControl()
            : this(GraphicsMode.Default)
        {
        }

        public GLControl(GraphicsMode mode)
        {
            mWindow = new NativeWindow(1, 1, string.Empty, GameWindowFlags.Default, mode, DisplayDevice.Default) { Visible = false };
            mContext = new GraphicsContext(mode, mWindow.WindowInfo);
            mContext.MakeCurrent(mWindow.WindowInfo);
            mContext.LoadAll();
        }

        public IGraphicsContext Context
        {
            get { return mContext; }
        }

        public void MakeCurrent()
        {
            mContext.MakeCurrent(mWindow.WindowInfo);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mContext != null)
                {
                    mContext.Dispose();
                    mContext = null;
                }

                if (mWindow != null)
                {
                    mWindow.Dispose();
                    mWindow = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
