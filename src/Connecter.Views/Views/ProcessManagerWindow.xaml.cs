/*
 * Hosts the process manager view model in a chromeless window, opening owned details and
 * activity-history windows when the view model raises its show requests. On close it unsubscribes
 * from those requests and disposes the view model. The size starts at a 900 by 250 minimum,
 * NonAeroInitialization adds 20 on each axis, and the custom resize thumbs clamp drags to that
 * minimum. The header grid drags the window and the Close command closes it.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Connecter.Components.ActivityHistory;
using Connecter.Controls;
using Connecter.ViewModels;
using sybelio;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for ProcessManagerWindow.xaml
    /// </summary>
    public partial class ProcessManagerWindow : ChromelessWindow
    {
        /// <summary>
        /// These constants hide the inherited MinWidth and MinHeight properties, so inside this
        /// class the names mean these numbers.
        /// </summary>
        const int MinWidth = 900;
        const int MinHeight = 250;

        public ProcessManagerWindow()
        {
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandExecute));

            // When ThrowShadow is false the window opens at exactly the 900 by 250 minimum.
            if (!ThrowShadow)
            {
                this.Width = MinWidth;
                this.Height = MinHeight;
            }
            
            this.InitializeComponent();

            // Read after InitializeComponent, so a DataContext set during that call is the one
            // subscribed to; any other type leaves the requests unhandled.
            var pmViewModel = this.DataContext as IProcessManagerViewModel;
            if (pmViewModel != null)
            {
                pmViewModel.ShowProcessErrorsRequest.Raised += OnShowProcessErrorsRequestRaisedEventHandler;
                pmViewModel.ShowProcessDetailsRequest.Raised += OnShowProcessDetailsRequestRaisedEventHandler;
                pmViewModel.ShowProcessActivityHistroryRequest.Raised += OnShowProcessActivityHistroryRequestRequestRaisedEventHandler;
            }
        }
        protected override void NonAeroInitialization()
        {
            this.Width = MinWidth + 20;
            this.Height = MinHeight + 20;
            base.NonAeroInitialization();
        }
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            var pmViewModel = this.DataContext as IProcessManagerViewModel;
            if (pmViewModel != null)
            {
                // Handlers are removed before disposal so the disposed view model no longer holds
                // references to this closed window.
                pmViewModel.ShowProcessErrorsRequest.Raised -= OnShowProcessErrorsRequestRaisedEventHandler;
                pmViewModel.ShowProcessDetailsRequest.Raised -= OnShowProcessDetailsRequestRaisedEventHandler;
                pmViewModel.ShowProcessActivityHistroryRequest.Raised -= OnShowProcessActivityHistroryRequestRequestRaisedEventHandler;
                pmViewModel.Dispose();
            }
        }

        void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        void OnShowProcessDetailsRequestRaisedEventHandler(object sender, SingleValueEventArgs<IProcessDetailsViewModel> e)
        {
            IProcessDetailsViewModel detailsViewModel = e.Value;
            // Owner = this keeps the child above the manager, and Show rather than ShowDialog
            // leaves the manager usable while it is open.
            ProcessDetailsWindow detailsWindow = new ProcessDetailsWindow(detailsViewModel) { Owner = this ,};
            detailsWindow.Show();
        }

        void OnShowProcessErrorsRequestRaisedEventHandler(object sender, SingleValueEventArgs<IProcessActivityHistoryViewModel> e)
        {
            IProcessActivityHistoryViewModel errorsHistroryViewModel = e.Value;
            // The errors and activity-history requests open the same window type; they differ only
            // in the view model passed.
            ProcessActivityHistoryWindow detailsWindow = new ProcessActivityHistoryWindow(errorsHistroryViewModel) { Owner = this ,};
            detailsWindow.Show();
        }

        void OnShowProcessActivityHistroryRequestRequestRaisedEventHandler(object sender, SingleValueEventArgs<IProcessActivityHistoryViewModel> e)
        {
            IProcessActivityHistoryViewModel errorsHistroryViewModel = e.Value;
            ProcessActivityHistoryWindow detailsWindow = new ProcessActivityHistoryWindow(errorsHistroryViewModel) { Owner = this ,};
            detailsWindow.Show();
        }

        void OnWindowHeaderGridOnMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        void OnThumbDragDeltaEventHandler(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as Thumb;

            // A SizeNWSE thumb resizes both axes; e.g. Width 950 dragged by -80 gives Max(870,
            // 900) = 900.
            if (thumb.Cursor == Cursors.SizeWE || thumb.Cursor == Cursors.SizeNWSE)
            {
                // Ensure that the Width of the Window does not get smaller than the minimum   
                this.Width = System.Math.Max(this.Width + e.HorizontalChange, MinWidth);
            }

            if (thumb.Cursor == Cursors.SizeNS || thumb.Cursor == Cursors.SizeNWSE)
            {
                // Ensure that the Height of the Window does not get smaller than the minimum   
                this.Height = System.Math.Max(this.Height + e.VerticalChange, MinHeight);
            }
        }
    }

}
