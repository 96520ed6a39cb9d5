using System;
using System.Windows;
using System.Windows.Input;
using Connecter.Components.Feedback;
using Connecter.Controls;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.ViewModels.Items;
using Connecter.Views;
using sybelio.Diagnostics;

namespace Connecter.Components.VideoPlayer
{
    /// <summary>
    /// Plays a video or audio file of an item, a version or a plain file. The volume is kept in
    /// the component's settings between sessions. In feedback mode the play window is the
    /// feedback target: the feedback button opens the feedback tools on the played item.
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
        /// Shows the window and starts playing the context's file.
        /// </summary>
        public async void Play(FeedbackSupportingToolContext context, bool isAudio, bool isInFeedbackMode, FeedbackState feedbackState = null)
        {
            IsAudio = isAudio;
            IsInFeedbackMode = isInFeedbackMode && mFeedbackToolsSuite.IsAvailable;
            mBehavior = new VideoPlayerBehavior(mItemTypeSystem, mVersionControlSystem, context);

            Show();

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
            if (e.Key == Key.Space)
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

        private async void OnFeedbackButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            if (mBehavior == null || !mBehavior.Context.IsItem)
            {
                return;
            }

            MediaPlayer.Pause();
            mIsPaused = true;
            await mFeedbackToolsSuite.OpenFeedbackAsync(mBehavior.Context.ToFeedbackTarget());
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
