/*
 * Shows the rating view model in a chromeless window that closes on the view model's close request
 * or the Close command, then disposes the view model. The initial 537 by 522 size grows by 20 per
 * axis in NonAeroInitialization.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for RatingWindow.xaml
    /// </summary>
    public partial class RatingWindow : ChromelessWindow
    {
        public RatingWindow(bool isNeverShowAgainVisible)
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseCommandAction));

            if (!ThrowShadow)
            {
                Width = 537;
                Height = 522;
            }

            InitializeComponent();
            var ratingVm = DataContext as IRatingViewModel;
            if (ratingVm != null)
            {
                // The close handler is attached before Initialize, so a close request raised
                // during initialization is still handled.
                ratingVm.CloseRequest.Raised += (o, e) => this.Close();
                ratingVm.Initialize(isNeverShowAgainVisible);
            }
        }

        protected override void NonAeroInitialization()
        {
            Width = 537 + 20;
            Height = 522 + 20;

            base.NonAeroInitialization();
        }

        void CloseCommandAction(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Disposal tests for BaseViewModel, a different type from the IRatingViewModel used at
            // construction, so a DataContext not deriving from it is not disposed.
            var viewModel = DataContext as BaseViewModel;
            if (viewModel != null)
            {
                viewModel.Dispose();
            }
        }

        void OnWindowHeaderGridOnMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
