/*
 * Chromeless window that shows a process-errors view model. The constructor binds it as the data
 * context, routes the Close command to closing the window, and sets a 750×500 size when
 * ThrowShadow is false. The non-Aero path uses 770×520 instead. The header grid drags the window,
 * and resize thumbs grow or shrink it, never below 300×300.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    public partial class ProcessErrorsWindow : ChromelessWindow
    {
        private const Int32 MinWidth = 300;
        private const Int32 MinHeight = 300;
    
        public ProcessErrorsWindow(IProcessErrorsViewModel viewModel)
        {
            // The data context is assigned before InitializeComponent, so the XAML's bindings find
            // the view model when they are created.
            this.DataContext = viewModel;

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, this.CloseCommandExecute));
            if (!ThrowShadow)
            {
                this.Width = 750;
                this.Height = 500;
            }

            this.InitializeComponent();
        }

        protected override void NonAeroInitialization()
        {
            this.Width = 770;
            this.Height = 520;

            base.NonAeroInitialization();
        }

        private void CloseCommandExecute(Object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        private void OnWindowHeaderGridOnMouseLeftButtonDownHandler(Object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void OnThumbDragDeltaEventHandler(Object sender, DragDeltaEventArgs e)
        {
            // The thumb's cursor selects the axis to resize: SizeWE sets width only, SizeNS sets
            // height only, and SizeNWSE sets both.
            Thumb thumbInfo = sender as Thumb;
            if (thumbInfo.Cursor == Cursors.SizeWE || thumbInfo.Cursor == Cursors.SizeNWSE)
            {
                // Example: width 750 with a HorizontalChange of -500 gives 250, which Math.Max
                // raises to 300.
                this.Width = Math.Max(this.Width + e.HorizontalChange, MinWidth);
            }

            if (thumbInfo.Cursor == Cursors.SizeNS || thumbInfo.Cursor == Cursors.SizeNWSE)
            {
                this.Height = Math.Max(this.Height + e.VerticalChange, MinHeight);
            }
        }
    }
}
