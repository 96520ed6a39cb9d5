/*
 * Tracks one tool window on behalf of a derived presenter service. A subclass creates the window
 * and calls OnToolOpened, which records it, marks the tool opened, hooks the window's Closed event
 * and raises ToolOpened. When the window closes, the handler unhooks itself, clears CurrentWindow
 * and raises ToolClosed. ShowTool and HideTool only change the recorded window's visibility and do
 * nothing when no window is recorded.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Services;

namespace Connecter
{
    public abstract class PreviewToolPresenterServiceBase<T> : DispatcherObjectBase<T>, IPreviewToolPresenterService
        where T : class, IDispatcherObject
    {
        public bool IsToolOpened { get; private set; }
        
        public event EventHandler ToolOpened;
        public event EventHandler ToolClosed;
        protected Window CurrentWindow { get; private set; }

        protected PreviewToolPresenterServiceBase(IDispatcherService dispatcher)
            : base(dispatcher)
        {}

        public void ShowTool()
        {
            if (CurrentWindow != null)
            {
                CurrentWindow.Visibility = Visibility.Visible;

                // Focus returns false when the window could not take focus, so Keyboard.Focus is
                // tried next.
                if (!CurrentWindow.Focus())
                {
                    Keyboard.Focus(CurrentWindow);
                }
            }
        }

        public void HideTool()
        {
            if (CurrentWindow != null)
            {
                // Hiding does not close the window, so it stays CurrentWindow and IsToolOpened
                // remains true. Mouse capture is released so that a hidden window does not keep
                // receiving mouse input.
                CurrentWindow.Visibility = Visibility.Hidden;
                CurrentWindow.ReleaseMouseCapture();
            }
        }

        protected void OnToolOpened(Window window)
        {
            IsToolOpened = true;
            CurrentWindow = window;
            CurrentWindow.Closed += OnWindowClosedEventHandler;

            ToolOpened?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when the presented tool is closed.
        /// Raises the ToolClosed event. 
        /// </summary>
        void OnToolClosed()
        {
            IsToolOpened = false;

            ToolClosed?.Invoke(this, EventArgs.Empty); 
        }

        protected void CloseIfAlreadyOpened()
        {
            Window win = CurrentWindow;
            // Closing raises Closed, which runs the handler that clears CurrentWindow and raises
            // ToolClosed.
            win?.Close();
        }

        void OnWindowClosedEventHandler(object sender, EventArgs e)
        {
            CurrentWindow.Closed -= OnWindowClosedEventHandler;
            CurrentWindow = null;
            
            OnToolClosed();
        }
    }
}
