using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.UI;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// The application's main window: hosts the main area and gives the adorner layer above it
    /// to overlays. Exported as the one <see cref="IDCMainWindow"/> the window manager imports.
    /// Its view model (exported as "MainWindowViewModel") toggles it between maximised and
    /// normal, on a double click on the title area or the maximise button. It shows the popup
    /// notifications.
    /// </summary>
    [Export(typeof(IDCMainWindow))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MainWindow : WindowBase, IDCMainWindow
    {
        [Import]
        private IMessageMediator mMessageMediator = null;

        [Import]
        private IPopupNotificationsQueue mPopupNotificationsQueue = null;

        [Import]
        private IDispatcherService mDispatcherService = null;

        [Import]
        private ISettingsManager mSettingsManager = null;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += OnLoadedEventHandler;
            SourceInitialized += OnSourceInitializedEventHandler;
            Closing += OnClosingEventHandler;
        }

        /// <summary>
        /// Before the window shows, it takes the bounds, maximised state and left and right column
        /// widths saved when it last closed. Bounds never saved, or on no screen any more, leave
        /// the XAML's size centred on the screen.
        /// </summary>
        private void OnSourceInitializedEventHandler(object sender, EventArgs e)
        {
            if (mSettingsManager.SettingExists(SettingsKeys.LastWindowPosX))
            {
                var bounds = new Rect(mSettingsManager.LastWindowPosX, mSettingsManager.LastWindowPosY, mSettingsManager.NormalWidth, mSettingsManager.NormalHeight);
                if (bounds.IntersectsWith(new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight)))
                {
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Left = bounds.Left;
                    Top = bounds.Top;
                    Width = bounds.Width;
                    Height = bounds.Height;
                }
                MainArea.LeftContainerColumn.Width = new GridLength(mSettingsManager.LastWindowLeftContainerSizeX);
                MainArea.RightContainerColumn.Width = new GridLength(mSettingsManager.LastWindowRightContainerSizeX);
            }
            if (mSettingsManager.WindowStateMaximized)
                WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// NormalWidth/Height and LastWindowPos are the bounds the window restores to,
        /// LastWindowSize its size as it closes.
        /// </summary>
        private void OnClosingEventHandler(object sender, CancelEventArgs e)
        {
            mSettingsManager.LastWindowPosX = RestoreBounds.Left;
            mSettingsManager.LastWindowPosY = RestoreBounds.Top;
            mSettingsManager.NormalWidth = RestoreBounds.Width;
            mSettingsManager.NormalHeight = RestoreBounds.Height;
            mSettingsManager.LastWindowSizeX = ActualWidth;
            mSettingsManager.LastWindowSizeY = ActualHeight;
            // Closed while minimised, the window keeps the maximised state it last stored.
            if (WindowState != WindowState.Minimized)
                mSettingsManager.WindowStateMaximized = WindowState == WindowState.Maximized;
            mSettingsManager.LastWindowLeftContainerSizeX = MainArea.LeftContainerColumn.ActualWidth;
            mSettingsManager.LastWindowRightContainerSizeX = MainArea.RightContainerColumn.ActualWidth;
        }

        /// <summary>
        /// From here on the notifications pushed to the popup notifications queue show in the
        /// window's popup notifications panel.
        /// </summary>
        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedEventHandler;
            new PopupNotificationsPresenter(mPopupNotificationsQueue, mDispatcherService, ShowPopupNotification).Start();
        }

        private IPopupNotificationViewModel ShowPopupNotification()
        {
            var view = new PopupNotificationView();
            PopupNotificationsPanel.Children.Add(view);
            return view.ViewModel;
        }

        public AdornerLayer GetAdornerLayer()
        {
            return RootAdornerDecorator.AdornerLayer;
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

        /// <summary>
        /// The mouse's back and forward buttons, released anywhere in the window, reach the
        /// gallery's navigate backward/forward commands.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            if (e.ChangedButton == MouseButton.XButton1)
                mMessageMediator.SendMessage(new MouseXButton1ReleasedMessage(e.Timestamp));
            else if (e.ChangedButton == MouseButton.XButton2)
                mMessageMediator.SendMessage(new MouseXButton2ReleasedMessage(e.Timestamp));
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
