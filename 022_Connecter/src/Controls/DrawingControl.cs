using System;
using System.Windows.Controls;
using Connecter.ViewModels;

namespace Connecter.Controls
{
    /// <summary>
    /// Surface of the 3D viewer on which feedback markups are drawn. It carries the feedback view
    /// model the markups belong to; disposing the control disposes that view model.
    /// </summary>
    public class DrawingControl : Canvas, IDisposable
    {
        public FeedbackContextsMainViewModel FeedbackContextsMainViewModel { get; set; }

        public void Dispose()
        {
            if (FeedbackContextsMainViewModel != null)
            {
                FeedbackContextsMainViewModel.Dispose();
                FeedbackContextsMainViewModel = null;
            }
        }
    }
}
