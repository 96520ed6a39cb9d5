using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Connecter.Components.Feedback;
using Connecter.Components.Lightbox;
using Connecter.Composition;
using Connecter.Controls;
using Connecter.Model;
using Connecter.Services;
using Connecter.Teamwork;
using Connecter.ViewModels;
using Connecter.ViewModels.Items;
using sybelio.Diagnostics;

namespace Connecter.Views
{
    /// <summary>
    /// The main (image) feedback tool: shows the preview of the current feedback context on the
    /// drawing surface, with the contexts and comments of the target beside it. An item target
    /// and a version target each have their own behaviour (FeedbackMainToolItemBehavior,
    /// FeedbackMainToolItemVersionBehavior); a context this tool cannot show hands the session
    /// to an additional tool.
    /// </summary>
    public partial class FeedbackMainToolWindow : FullScreenWindowBase
    {
        private readonly IFeedbackToolsSuite mFeedbackToolsSuite;
        private readonly FeedbackTarget mTarget;
        private readonly FeedbackState mFeedbackState;
        private readonly IFeedbackMainToolBehavior mBehavior;

        private CancellationTokenSource mLoadImageCancellation;

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(FeedbackMainToolWindow), new PropertyMetadata(false));

        /// <summary>
        /// A null feedback state starts a new session on the target; a state restores the session
        /// another tool handed over.
        /// </summary>
        public FeedbackMainToolWindow(IMessageDialog messageDialog, IItemTypeSystem itemTypeSystem, IPreviewsGenerator previewsGenerator, IFeedbackToolsSuite feedbackToolsSuite, FeedbackTarget target, FeedbackState feedbackState)
        {
            MessageDialog = messageDialog;
            ItemTypeSystem = itemTypeSystem;
            PreviewsGenerator = previewsGenerator;
            mFeedbackToolsSuite = feedbackToolsSuite;
            mTarget = target;
            mFeedbackState = feedbackState;
            ItemInfoViewModel = new ItemInfoViewModel();
            FriendlyStateViewModel = new FriendlyStateViewModel();

            InitializeComponent();

            Drawing.StartFeedbackSession(messageDialog, itemTypeSystem, previewsGenerator);
            FeedbackPanel.DataContext = Drawing.FeedbackContextsMainViewModel;

            if (target.IsItemVersion)
            {
                mBehavior = new FeedbackMainToolItemVersionBehavior(this, target);
            }
            else
            {
                mBehavior = new FeedbackMainToolItemBehavior(this, target);
            }

            Drawing.FeedbackContextsMainViewModel.PropertyChanged += OnFeedbackContextsMainViewModelPropertyChangedEventHandler;

            // Contexts are loaded once the window is shown, so a switch to another tool on the
            // first context closes a window that is already open.
            Loaded += OnLoadedEventHandler;
        }

        public IMessageDialog MessageDialog { get; private set; }

        public IItemTypeSystem ItemTypeSystem { get; private set; }

        public IPreviewsGenerator PreviewsGenerator { get; private set; }

        public ItemInfoViewModel ItemInfoViewModel { get; private set; }

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// Loads the preview of the current context; a load still running is cancelled.
        /// </summary>
        public async void LoadImage()
        {
            if (mLoadImageCancellation != null)
            {
                mLoadImageCancellation.Cancel();
            }
            var cancellation = new CancellationTokenSource();
            mLoadImageCancellation = cancellation;

            Image.Source = null;
            Drawing.ContentSize = Size.Empty;
            FriendlyStateViewModel.Hide();

            try
            {
                await mBehavior.LoadImageAsync(Drawing.FeedbackContextsMainViewModel.CurrentContext.FeedbackContext, cancellation.Token);
                // The markups are kept in the units of the shown preview.
                if (Image.Source != null)
                {
                    Drawing.ContentSize = new Size(Image.Source.Width, Image.Source.Height);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading the feedback image");
                FriendlyStateViewModel.Show("Preview is not available");
            }
        }

        /// <summary>
        /// Hands the session to an additional tool that supports the current context and closes
        /// this window; when none does, the window stays open without a preview.
        /// </summary>
        public void TrySwitchTool()
        {
            if (mFeedbackToolsSuite.SwitchToAdditionalTool(Drawing.FeedbackContextsMainViewModel.FeedbackCommentsViewModel.GetFeedbackState()))
            {
                Close();
                return;
            }

            Image.Source = null;
            Drawing.ContentSize = Size.Empty;
            FriendlyStateViewModel.Show("Preview is not available");
        }

        /// <summary>
        /// The markup buttons carry their markup type; the behaviour decides whether markups can
        /// be drawn on the current context.
        /// </summary>
        private async void OnMarkupTypeButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            var markupType = (MarkupType)((FrameworkElement)e.OriginalSource).Tag;
            if (markupType == MarkupType.None || await mBehavior.CanChangeMarkupTypeAsync())
            {
                Drawing.MarkupType = markupType;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (mLoadImageCancellation != null)
            {
                mLoadImageCancellation.Cancel();
            }

            Drawing.FeedbackContextsMainViewModel.PropertyChanged -= OnFeedbackContextsMainViewModelPropertyChangedEventHandler;
            Drawing.Dispose();
        }

        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedEventHandler;

            if (mFeedbackState != null)
            {
                Drawing.FeedbackContextsMainViewModel.FeedbackCommentsViewModel.SetState(mFeedbackState);
            }
            else
            {
                Drawing.FeedbackContextsMainViewModel.FeedbackCommentsViewModel.SetContext(mTarget);
            }
        }

        private void OnFeedbackContextsMainViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentContext")
            {
                mBehavior.HandleCurrentContextChanged(Drawing.FeedbackContextsMainViewModel.CurrentContext.FeedbackContext);
            }
        }
    }
}
