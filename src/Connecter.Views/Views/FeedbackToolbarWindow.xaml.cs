using System;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Components.Feedback;
using Connecter.Controls;

namespace Connecter.Views
{
    /// <summary>
    /// Separate tool window holding the feedback toolbar of a viewer; the viewer shows, hides and
    /// closes it with its feedback panel. Its buttons choose the type of the markups drawn on the
    /// viewer's drawing surface, once the viewer says markups can be drawn.
    /// </summary>
    public partial class FeedbackToolbarWindow : Window
    {
        private readonly DrawingControl mDrawingControl;
        private readonly Func<Task<bool>> mCanChangeMarkupTypeAsync;

        public FeedbackToolbarWindow(DrawingControl drawingControl, Func<Task<bool>> canChangeMarkupTypeAsync)
        {
            mDrawingControl = drawingControl;
            mCanChangeMarkupTypeAsync = canChangeMarkupTypeAsync;

            InitializeComponent();
        }

        private async void OnMarkupTypeButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            var markupType = (MarkupType)((FrameworkElement)e.OriginalSource).Tag;
            if (markupType == MarkupType.None || await mCanChangeMarkupTypeAsync())
            {
                mDrawingControl.MarkupType = markupType;
            }
        }
    }
}
