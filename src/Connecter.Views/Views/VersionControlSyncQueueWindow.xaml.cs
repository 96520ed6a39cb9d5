/*
 * Window code-behind: a left click anywhere drags the window, and each action row marks its row
 * view model as loaded once its element loads.
 */
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    public partial class VersionControlSyncQueueWindow : WindowBase
    {
        public VersionControlSyncQueueWindow()
        {
            InitializeComponent();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove needs the left button held down, which is true inside this handler.
            DragMove();
        }

        /// <summary>
        /// An action's thumbnail loads once its view is loaded (the row view model's
        /// IsViewLoaded).
        /// </summary>
        private void OnActionItemLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // A DataContext that is null or not a row view model is skipped.
            var action = ((FrameworkElement)sender).DataContext as IVirtualizedDataGridRowViewModel;
            if (action != null)
                action.IsViewLoaded = true;
        }
    }
}
