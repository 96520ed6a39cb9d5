/*
 * Code-behind for the file types settings view: it loads its XAML and replaces a scroll viewer's
 * default mouse-wheel scrolling with one line per wheel notch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Connecter.Views
{
    public partial class ApplicationSettingsFileTypesView : UserControl
    {
        public ApplicationSettingsFileTypesView()
        {
            this.InitializeComponent();
        }

        private void OnScrollViewerPreviewMouseWheelEventHandler(Object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // A positive Delta is the wheel turned away from the user, so it scrolls up one line;
            // zero or negative scrolls down.
            if (e.Delta > 0)
            {
                scrollViewer.LineUp();
            }
            else
            {
                scrollViewer.LineDown();
            }

            // Marking the event handled stops the default wheel scrolling from also running, so
            // each notch moves exactly one line.
            e.Handled = true;
        }
    }
}
