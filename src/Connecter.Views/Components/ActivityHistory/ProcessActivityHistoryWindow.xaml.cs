/*
 * Hosts a process activity history dialog whose data lives in an IProcessActivityHistoryViewModel
 * set as DataContext. Callers push new history through Refresh and read IsClosed or IsOpened to
 * learn whether the window has closed. The window moves by dragging its header and resizes through
 * thumbs, never below 300 by 300.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Connecter.Components.ActivityHistory;
using Connecter.Controls;
using Connecter.UI;
using Connecter.ViewModels;

namespace Connecter.Components.ActivityHistory
{
    public partial class ProcessActivityHistoryWindow : IActivityHistoryDialog
    {
        private const int MinWidth = 300;
        private const int MinHeight = 300;

        private IProcessActivityHistoryViewModel ViewModel
        {
            // Yields null when DataContext is not that view model, so Refresh relies on the
            // constructor's assignment staying in place.
            get { return DataContext as IProcessActivityHistoryViewModel; }
        }

        public bool IsClosed { get; private set; }
        /// <summary>
        /// True from construction until OnClosed runs, so it does not tell whether the window was
        /// ever shown.
        /// </summary>
        public bool IsOpened { get { return !IsClosed; } }

        public ProcessActivityHistoryWindow(IProcessActivityHistoryViewModel viewModel)
        {
            DataContext = viewModel;
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandExecute));
            // These sizes apply only when ThrowShadow is false; the NonAeroInitialization override
            // sets 770 by 520 before calling the base.
            if (!ThrowShadow)
            {
                Width = 750;
                Height = 500;
            }
            InitializeComponent();
        }

        public void Refresh(IEnumerable<ProcessActivity> activityHistory)
        {
            ViewModel.Refresh(activityHistory);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            IsClosed = true;
        }

        protected override void NonAeroInitialization()
        {
            Width = 770;
            Height = 520;
            base.NonAeroInitialization();
        }

        private void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void OnWindowHeaderGridOnMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OnThumbDragDeltaEventHandler(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as Thumb;
            // The thumb's cursor picks the axis, and SizeNWSE passes both checks so a corner thumb
            // resizes both; e.g. Width 310 with HorizontalChange -30 gives max(280, 300) = 300.
            if (thumb.Cursor == Cursors.SizeWE || thumb.Cursor == Cursors.SizeNWSE)
            {
                Width = Math.Max(Width + e.HorizontalChange, MinWidth);
            }
            if (thumb.Cursor == Cursors.SizeNS || thumb.Cursor == Cursors.SizeNWSE)
            {
                Height = Math.Max(Height + e.VerticalChange, MinHeight);
            }
        }
    }
}
