/*
 * Puts a given element in a window owned by the application's main window and reuses the element's
 * data context. Pressing the left button anywhere on the window drags it.
 */
using Connecter.Controls;
using System.Windows;
using System.Windows.Input;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for CommonWindow.xaml
    /// </summary>
    public partial class CommonWindow : WindowBase
    {
        public CommonWindow(FrameworkElement content)
        {
            InitializeComponent();

            Owner = Application.Current.MainWindow;

            Content = content;
            DataContext = content.DataContext;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }
    }
}
