using System;
using System.ComponentModel.Composition;
using System.Windows;
using Connecter.Composition;

namespace Connecter.Services
{
    /// <summary>
    /// The window of a view model (IWindowLifetimeService, 039): its size and position, closing,
    /// minimizing and maximizing. The window is the one of the element injected as context; until
    /// an element in a window is injected, it is the main window.
    /// </summary>
    [ExportService(ServiceType.Runtime, typeof(IWindowLifetimeService))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WindowLifetimeService : IWindowLifetimeService
    {
        private Window mInjectedWindow;
        private Action mOnWindowClosedAction;

        private Window Window
        {
            get { return mInjectedWindow ?? Application.Current.MainWindow; }
        }

        public double WindowWidth { get { return Window.ActualWidth; } }
        public double WindowHeight { get { return Window.ActualHeight; } }
        public double WindowPosX { get { return Window.Left; } }
        public double WindowPosY { get { return Window.Top; } }

        public Action OnWindowClosedAction
        {
            set { mOnWindowClosedAction = value; }
        }

        public void InjectContext(object context)
        {
            var element = context as DependencyObject;
            var window = element as Window ?? (element == null ? null : Window.GetWindow(element));
            if (window == null || window == mInjectedWindow)
                return;

            Dispose();
            mInjectedWindow = window;
            mInjectedWindow.Closed += OnWindowClosed;
        }

        public void CloseWindow()
        {
            Window.Close();
        }

        public void MinimizeWindow()
        {
            Window.WindowState = WindowState.Minimized;
        }

        public void ToggleWindowState()
        {
            Window.WindowState = Window.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        public void Dispose()
        {
            if (mInjectedWindow != null)
                mInjectedWindow.Closed -= OnWindowClosed;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            mOnWindowClosedAction?.Invoke();
        }
    }
}
