/*
 * Replaces the scroll viewer's own wheel scrolling with one line per wheel event.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for ManageFileTypesView.xaml
    /// </summary>
    public partial class ManageFileTypesView : UserControl
    {
        public ManageFileTypesView()
        {
            InitializeComponent();
        }

        private void OnScrollViewerPreviewMouseWheelEventHandler(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            // Any positive delta scrolls up one line and zero or negative scrolls down, whatever
            // the wheel's magnitude; marking the event handled stops the default scroll from also
            // running.
            if (e.Delta > 0)
            {
                scrollViewer.LineUp();
            }
            else
            {
                scrollViewer.LineDown();
            }
            
            e.Handled = true;
        }
    }
}
