/*
 * Closes this window when its view model raises a close request. It subscribes to that request on
 * load, only if the data context implements ICloseRequestViewModel.
 */
using System;
using System.Windows;
using Connecter.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
    public partial class WhatsNewWindow : ChromelessWindow
    {
        public WhatsNewWindow()
        {
            this.InitializeComponent();
        }
        
        private void OnLoadedEventHandler(Object sender, RoutedEventArgs e)
        {
            ICloseRequestViewModel viewModel = this.DataContext as ICloseRequestViewModel;
            // If the data context is missing or of another type, nothing is subscribed and the
            // view model cannot close the window.
            if (viewModel != null)
            {
                viewModel.CloseRequest.Raised += (_o, _e) => this.Close();
            }
        }
    }
}
