using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.ViewModels;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using TextBox = System.Windows.Controls.TextBox;
using Connecter.Components.Feedback;
using Connecter.Components.ModelsVisualizer;

namespace Connecter.Views
{
    public partial class ModelsVisualizerWindow : FullScreenWindowBase
    {
        private const string DrawingControlName = "DrawingControl";
        private const string CurrentFrameImageControlName = "CurrentFrameImage";

        private readonly FeedbackSupportingToolContext mContext;
        private DrawingControl mDrawingControl;
        private FrameworkElement mCurrentFrameImage;
        private FeedbackToolbarWindow mToolbarWindow;
        private bool mShowFeedback;
        private FeedbackState mFeedbackState;

        /// <summary>
        /// Null when the DataContext is not an IModelsVisualizerViewModel; the constructor relies
        /// on XAML having set it.
        /// </summary>
        private IModelsVisualizerViewModel ViewModel
        {
            get { return DataContext as IModelsVisualizerViewModel; }
        }

        public ModelsVisualizerWindow(FeedbackSupportingToolContext context)
        {
            InitializeComponent();
            this.mContext = context;

            ViewModel.Initialize();

            this.mPropagateHandledInputEvents = true;
        }

        public void ShowWindow(SceneNavigationState navigationState, ISceneState sceneState, bool showFeedback = false, FeedbackState feedbackState = null)
        {
            // Stored before ShowDialog, which blocks until close, because OnKeyDown reads
            // mShowFeedback while the dialog runs.
            this.mShowFeedback = showFeedback;
            this.mFeedbackState = feedbackState;
            this.InitDimensions();

            this.ViewModel.Initialize(this.mContext, navigationState, sceneState);

            this.ShowDialog();
        }

        #region overrides

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Content is cleared and the handler removed before Dispose so the feedback view model
            // no longer calls into this closed window.
            this.Content = null;

            if (mDrawingControl != null)
            {
                mDrawingControl.FeedbackContextsMainViewModel.PropertyChanged -= OnFeedbackContextsMainViewModelPropertyChangedEventHandler;

                mDrawingControl.Dispose();
            }

            // The toolbar is a separate window and would stay open unless closed here.
            if (this.mToolbarWindow != null)
            {
                this.mToolbarWindow.Close();
                this.mToolbarWindow = null;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // While feedback tools are shown, Escape and Space do not close the preview.
            if (!this.mShowFeedback)
            {
                if (e.Key == Key.Escape || e.Key == Key.Space)
                {
                    this.Close();
                }
            }
        }

        #endregion

        private void OnFeedbackContextsMainViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPanelCollapsed")
            {
                //we need to toggle the visibility of the toolbar
                if (this.mDrawingControl.FeedbackContextsMainViewModel.IsPanelCollapsed)
                {
                    this.mToolbarWindow.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.mToolbarWindow.Visibility = Visibility.Visible;
                }

                this.FocusWithDelay();
            }
        }
    }
}
