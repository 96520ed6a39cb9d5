/*
 * Code-behind for the chromeless web catalogs progress window. It closes on the Close command,
 * lets a left-button drag move it by its header, and disposes a BaseViewModel data context once
 * the window has closed.
 */
using System.Windows.Input;
using Connecter.Controls;

namespace Connecter.Views
{
    public partial class WebCatalogsProgressWindow : ChromelessWindow
    {
        public WebCatalogsProgressWindow()
        {
            InitializeComponent();

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, OnCloseCommandEvecutedEventHandler));
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            // Any other data context, or none, is left alone.
            if (DataContext is ViewModels.BaseViewModel viewModel)
            {
                viewModel.Dispose();
            }
        }

        private void OnCloseCommandEvecutedEventHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        private void OnWindowHeaderGridOnMouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, which holds here because it
            // runs from a left-button-down handler.
            DragMove();
        }
    }
}
