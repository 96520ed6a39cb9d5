using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Connecter.Components.Feedback;
using Connecter.Components.Lightbox;
using Connecter.Composition;
using Connecter.Controls;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Teamwork;
using Connecter.ViewModels;
using Connecter.ViewModels.Items;
using Connecter.Views;
using sybelio.Diagnostics;

namespace Connecter.Components.VideoPlayer
{
    /// <summary>
    /// Plays a video or audio file of an item, a version or a plain file. The volume is kept in
    /// the component's settings between sessions. In feedback mode the window holds the feedback
    /// session the suite hands it (or a new one on the played item or version): its contexts and
    /// comments are shown beside the video, a video-frame context shows its frame with the
    /// markups of its comments, and the feedback button adds the current frame as a context. A
    /// context the player cannot show hands the session to another tool.
    /// </summary>
    public partial class VideoPlayerWindow : WindowBase
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IFeedbackToolsSuite mFeedbackToolsSuite;
        private readonly IVersionControlSystem mVersionControlSystem;

        private VideoPlayerSettingsProvider mSettingsProvider;
        private VideoPlayerBehavior mBehavior;

        public static readonly DependencyProperty IsAudioProperty =
            DependencyProperty.Register("IsAudio", typeof(bool), typeof(VideoPlayerWindow), new PropertyMetadata(false));

        public static readonly DependencyProperty IsInFeedbackModeProperty =
            DependencyProperty.Register("IsInFeedbackMode", typeof(bool), typeof(VideoPlayerWindow), new PropertyMetadata(false));

        public VideoPlayerWindow(IMessageDialog messageDialog, IItemTypeSystem itemTypeSystem, IFeedbackToolsSuite feedbackToolsSuite, IVersionControlSystem versionControlSystem)
        {
            mMessageDialog = messageDialog;
            mItemTypeSystem = itemTypeSystem;
            mFeedbackToolsSuite = feedbackToolsSuite;
            mVersionControlSystem = versionControlSystem;
            ItemInfoViewModel = new ItemInfoViewModel();

            InitializeComponent();
        }

        public ItemInfoViewModel ItemInfoViewModel { get; private set; }

        public bool IsAudio
        {
            get { return (bool)GetValue(IsAudioProperty); }
            set { SetValue(IsAudioProperty, value); }
        }

        public bool IsInFeedbackMode
        {
            get { return (bool)GetValue(IsInFeedbackModeProperty); }
            set { SetValue(IsInFeedbackModeProperty, value); }
        }

        /// <summary>
        /// Reads the kept volume; it is written back when the window closes.
        /// </summary>
        public void InitializeSettings(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = new VideoPlayerSettingsProvider(settingsProvider);
            var settings = mSettingsProvider.VideoPlayerSettings ?? VideoPlayerSettings.Default();
            settings.EnsureValuesAreCorrect();
            MediaPlayer.Volume = settings.VolumeValue;
        }

        /// <summary>
        /// Shows the window and starts playing the context's file. A plain file has no feedback
        /// target, so it is only played.
        /// </summary>
        public async void Play(FeedbackSupportingToolContext context, bool isAudio, bool isInFeedbackMode, FeedbackState feedbackState = null)
        {
            IsAudio = isAudio;
            IsInFeedbackMode = isInFeedbackMode && mFeedbackToolsSuite.IsAvailable && !context.IsFilePath;
            mBehavior = new VideoPlayerBehavior(mItemTypeSystem, mVersionControlSystem, context);

            Show();

            // Started on the open window, so a hand-over on the first context closes a shown one.
            if (IsInFeedbackMode)
            {
                StartFeedback(context.ToFeedbackTarget(), feedbackState);
            }

            try
            {
                await mBehavior.LoadMediaSourceAsync(MediaPlayer, ItemInfoViewModel);
                MediaPlayer.Play();
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while opening the media file");
                mMessageDialog.ShowError("The file cannot be played");
                Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            MediaPlayer.Stop();
            MediaPlayer.Close();

            if (Drawing.FeedbackContextsMainViewModel != null)
            {
                Drawing.FeedbackContextsMainViewModel.PropertyChanged -= OnFeedbackContextsMainViewModelPropertyChangedEventHandler;
                Drawing.Dispose();
            }

            if (mSettingsProvider != null)
            {
                var settings = new VideoPlayerSettings { VolumeValue = MediaPlayer.Volume };
                settings.EnsureValuesAreCorrect();
                mSettingsProvider.VideoPlayerSettings = settings;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // A space typed in the feedback panel's text boxes stays text.
            if (e.Key == Key.Space && !(e.OriginalSource is System.Windows.Controls.TextBox))
            {
                OnPlayPauseButtonClickEventHandler(this, null);
                e.Handled = true;
            }
        }

        private bool mIsPaused;

        private void OnPlayPauseButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            if (mIsPaused)
            {
                MediaPlayer.Play();
            }
            else
            {
                MediaPlayer.Pause();
            }
            mIsPaused = !mIsPaused;
        }

        private void OnStopButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            MediaPlayer.Stop();
            mIsPaused = true;
        }

        /// <summary>
        /// The session comes from the tool that handed it over (a null state starts one on the
        /// target), as in the main feedback tool. A new context is the frame now shown.
        /// </summary>
        private void StartFeedback(FeedbackTarget target, FeedbackState feedbackState)
        {
            var feedbackContextsMainViewModel = Drawing.StartFeedbackSession(mMessageDialog, mItemTypeSystem, CompositionCore.Get<IPreviewsGenerator>());
            feedbackContextsMainViewModel.EnableAddContextFromCurrentPreviewState(() => VideoFrameFeedbackContext.Entity(MediaPlayer.Position), null);
            feedbackContextsMainViewModel.PropertyChanged += OnFeedbackContextsMainViewModelPropertyChangedEventHandler;
            FeedbackPanel.DataContext = feedbackContextsMainViewModel;

            if (feedbackState != null)
            {
                feedbackContextsMainViewModel.FeedbackCommentsViewModel.SetState(feedbackState);
            }
            else
            {
                feedbackContextsMainViewModel.FeedbackCommentsViewModel.SetContext(target);
            }
        }

        /// <summary>
        /// A video frame is shown paused with its markups; the whole video (the entity) is
        /// commented on without markups. Any other context goes to the tool that shows it.
        /// </summary>
        private void ShowCurrentContext()
        {
            var currentContext = Drawing.FeedbackContextsMainViewModel.CurrentContext;
            if (currentContext == null)
            {
                return;
            }

            var feedbackContext = currentContext.FeedbackContext;
            var target = Drawing.FeedbackContextsMainViewModel.Target;
            if (feedbackContext.Type == FeedbackContextType.VideoFrame)
            {
                // The frame is shown once the media is open.
                if (!MediaPlayer.HasVideo)
                {
                    return;
                }

                MediaPlayer.Pause();
                mIsPaused = true;
                MediaPlayer.Position = feedbackContext.VideoFrameTimestamp();
                Drawing.ContentSize = MediaPlayer.HasVideo ? new Size(MediaPlayer.NaturalVideoWidth, MediaPlayer.NaturalVideoHeight) : Size.Empty;
            }
            else if (feedbackContext.Type == FeedbackContextType.Entity && mItemTypeSystem.IsVideo(feedbackContext.ContextSource.GetTargetFileName(target).Extension))
            {
                Drawing.ContentSize = Size.Empty;
            }
            else
            {
                var feedbackState = Drawing.FeedbackContextsMainViewModel.FeedbackCommentsViewModel.GetFeedbackState();
                Close();
                mFeedbackToolsSuite.SwitchTool(feedbackState);
            }
        }

        private async void AddCurrentFrameContextAsync()
        {
            MediaPlayer.Pause();
            mIsPaused = true;
            await Drawing.FeedbackContextsMainViewModel.AddContextFromCurrentPreviewStateAsync(true);
        }

        private void OnFeedbackButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            if (Drawing.FeedbackContextsMainViewModel != null)
            {
                AddCurrentFrameContextAsync();
            }
        }

        /// <summary>
        /// Markups are drawn on a frame: on the whole video the current frame is added as a
        /// context first.
        /// </summary>
        private async void OnMarkupTypeButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            var markupType = (MarkupType)((FrameworkElement)e.OriginalSource).Tag;
            var currentContext = Drawing.FeedbackContextsMainViewModel.CurrentContext;
            if (markupType != MarkupType.None && (currentContext == null || currentContext.FeedbackContext.Type != FeedbackContextType.VideoFrame))
            {
                MediaPlayer.Pause();
                mIsPaused = true;
                await Drawing.FeedbackContextsMainViewModel.AddContextFromCurrentPreviewStateAsync(true);
            }
            Drawing.MarkupType = markupType;
        }

        private void OnFeedbackContextsMainViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentContext")
            {
                ShowCurrentContext();
            }
        }

        /// <summary>
        /// The frame size is known once the media is open, so the current context is shown again.
        /// </summary>
        private void OnMediaOpenedEventHandler(object sender, RoutedEventArgs e)
        {
            if (Drawing.FeedbackContextsMainViewModel != null)
            {
                ShowCurrentContext();
            }
        }

        private void OnMediaFailedEventHandler(object sender, ExceptionRoutedEventArgs e)
        {
            Log.Error(e.ErrorException, "Error while playing the media file");
            mMessageDialog.ShowError("The file cannot be played");
        }

        private void OnHeaderMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
