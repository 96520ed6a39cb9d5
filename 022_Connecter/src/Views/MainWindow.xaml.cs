using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;
using Connecter.ViewModels.MainWindow;

namespace Connecter.Views
{
    /// <summary>
    /// The application's main window: hosts the main area and gives the adorner layer above it
    /// to overlays. Exported as the one <see cref="IDCMainWindow"/> the window manager imports.
    /// Its view model (exported as "MainWindowViewModel") asks it to toggle between maximised and
    /// normal; a double click on the title area does so.
    /// </summary>
    [Export(typeof(IDCMainWindow))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MainWindow : WindowBase, IDCMainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                viewModel.ToggleWindowStateRequest.Raised += OnToggleWindowStateRequestRaisedEventHandler;
                viewModel.ShowWindowRequest.Raised += (s, e) => Show();
                viewModel.HideWindowRequest.Raised += (s, e) => Hide();
            }
        }

        public AdornerLayer GetAdornerLayer()
        {
            return RootAdornerDecorator.AdornerLayer;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            var viewModel = DataContext as MainWindowViewModel;
            if (viewModel != null)
            {
                viewModel.ToggleWindowStateRequest.Raised -= OnToggleWindowStateRequestRaisedEventHandler;
                viewModel.OnWindowClosed();
            }
        }

        private void OnToggleWindowStateRequestRaisedEventHandler(object sender, EventArgs e)
        {
            WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        private void OnTitleAreaMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                (DataContext as IMainWindowViewModel)?.ToggleWindowState();
                e.Handled = true;
                return;
            }

            if (WindowState == WindowState.Normal)
            {
                DragMove();
            }
        }

        private void OnMinimizeButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void OnMaximizeButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            (DataContext as IMainWindowViewModel)?.ToggleWindowState();
        }
    }
}
