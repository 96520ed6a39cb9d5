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
using Connecter.Components.Lightbox;
using Connecter.Components.ModelsVisualizer;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Services;
using Connecter.Teamwork;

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

            if (showFeedback)
            {
                this.EnableFeedback();
            }

            this.ShowDialog();
        }

        /// <summary>
        /// The feedback session is held by the drawing surface over the 3D frame; the view model
        /// adds the current 3D view as a context and restores the view of a selected one. The
        /// feedback view model needs more services than the presenter has; the rest come from the
        /// application's container, as in the other feedback tools.
        /// </summary>
        private void EnableFeedback()
        {
            this.mDrawingControl = (DrawingControl)this.FindName(DrawingControlName);

            var feedbackContextsMainViewModel = this.mDrawingControl.StartFeedbackSession(CompositionCore.Get<IMessageDialog>(), CompositionCore.Get<IItemTypeSystem>(), CompositionCore.Get<IPreviewsGenerator>());
            this.FeedbackPanel.DataContext = feedbackContextsMainViewModel;
            this.FeedbackPanel.Visibility = Visibility.Visible;
            feedbackContextsMainViewModel.PropertyChanged += OnFeedbackContextsMainViewModelPropertyChangedEventHandler;
            ((INotifyPropertyChanged)this.ViewModel).PropertyChanged += OnViewModelPropertyChangedEventHandler;

            this.ViewModel.EnableFeedback(feedbackContextsMainViewModel, () => feedbackContextsMainViewModel.FeedbackCommentsViewModel.GetFeedbackState());

            this.mToolbarWindow = new FeedbackToolbarWindow(this.mDrawingControl, this.ViewModel.CanChangeMarkupTypeAsync);
        }

        #region overrides

        /// <summary>
        /// The session is loaded once the window is shown, so a hand-over to another tool on the
        /// first context closes a window that is open: a state restores the session another tool
        /// handed over, none starts one on the shown asset.
        /// </summary>
        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            if (this.mDrawingControl == null)
            {
                return;
            }

            // Owned once this window is shown: WPF refuses an owner whose window is not created yet.
            this.mToolbarWindow.Owner = this;
            this.mToolbarWindow.Left = this.Left + 10;
            this.mToolbarWindow.Top = this.Top + 60;
            this.mToolbarWindow.Show();

            var feedbackCommentsViewModel = this.mDrawingControl.FeedbackContextsMainViewModel.FeedbackCommentsViewModel;
            if (this.mFeedbackState != null)
            {
                feedbackCommentsViewModel.SetState(this.mFeedbackState);
            }
            else
            {
                feedbackCommentsViewModel.SetContext(this.mContext.ToFeedbackTarget());
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Content is cleared and the handler removed before Dispose so the feedback view model
            // no longer calls into this closed window.
            this.Content = null;

            if (mDrawingControl != null)
            {
                ((INotifyPropertyChanged)this.ViewModel).PropertyChanged -= OnViewModelPropertyChangedEventHandler;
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

        /// <summary>
        /// Markups are drawn on a 3D view only, in the units of its frame (the viewport the view
        /// model renders).
        /// </summary>
        private void OnViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CanDrawMarkups")
            {
                this.mDrawingControl.ContentSize = this.ViewModel.CanDrawMarkups
                    ? new Size(DefaultModelRenderingSettings.ViewportSize.Width, DefaultModelRenderingSettings.ViewportSize.Height)
                    : Size.Empty;
            }
        }

        private void OnViewportMouseEnterEventHandler(object sender, MouseEventArgs e)
        {
            this.ViewModel.IsMouseOverViewport = true;
        }

        private void OnViewportMouseLeaveEventHandler(object sender, MouseEventArgs e)
        {
            this.ViewModel.IsMouseOverViewport = false;
        }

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
