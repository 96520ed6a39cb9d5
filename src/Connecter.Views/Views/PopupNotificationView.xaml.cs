using System;
using System.Windows.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// One popup notification over its own view model ("PopupNotificationsMainViewModel"), shown
    /// in the main window's popup notifications panel; it leaves the panel when the view model
    /// asks to close (close button, action button or the end of its duration).
    /// </summary>
    public partial class PopupNotificationView : UserControl
    {
        public PopupNotificationView()
        {
            InitializeComponent();

            var viewModel = (IPopupNotificationViewModel)DataContext;
            EventHandler close = null;
            close = (sender, e) =>
            {
                viewModel.CloseWindowRequest.Raised -= close;
                (Parent as Panel)?.Children.Remove(this);
            };
            viewModel.CloseWindowRequest.Raised += close;
        }

        public IPopupNotificationViewModel ViewModel => (IPopupNotificationViewModel)DataContext;
    }
}
