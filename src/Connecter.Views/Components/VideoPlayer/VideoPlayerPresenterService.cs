/*
 * Opens audio and video, given as repository items or file paths, in a player window owned by the
 * application's main window, and also serves as a feedback tool for video targets. Every entry
 * point wraps its input in a FeedbackSupportingToolContext and funnels into the private Play. Play
 * checks that the content is on disk, calls CloseIfAlreadyOpened, builds a configured window,
 * reports it through OnToolOpened, then starts playback. The feedback entry points run that same
 * path through the dispatcher. The constructor registers the instance with the feedback suite and
 * sets up the settings scope that every new window reads.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Connecter.Components.Feedback;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Views;

namespace Connecter.Components.VideoPlayer
{
    /// <summary>
    /// Both contracts resolve to one shared instance, so item playback and feedback playback go
    /// through the same object.
    /// </summary>
    [Export(typeof (IPreviewToolPresenterService))]
    [Export(typeof (IVideoPlayerPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class VideoPlayerPresenterService : PreviewToolPresenterServiceBase<IVideoPlayerPresenterService>, IVideoPlayerPresenterService, IFeedbackTool
    {
        #region Fields

        /// <summary>
        /// Settings scope name, passed to the settings provider once in the constructor.
        /// </summary>
        private const string ComponentName = "VideoPlayer";

        private readonly IMessageDialog mMessageDialog;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IFileContentService mFileContentService;
        
        private readonly IFeedbackToolsSuite mFeedbackToolsSuite;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IComponentSettingsProvider mSettingsProvider;

        #endregion

        /// <summary>
        /// Fixed classification reported to the feedback suite; it does not depend on the target.
        /// </summary>
        public FeedbackToolType Type
        {
            get { return FeedbackToolType.Additional; }
        }

        public RelativePriority Priority
        {
            get { return RelativePriority.Low; }
        }

        #region Constructor

        [ImportingConstructor]
        public VideoPlayerPresenterService(IMessageDialog messageDialog,
                                           IDispatcherService dispatcher,
                                           IItemTypeSystem itemTypeSystem,
                                           IFileContentService fileContentService, 
                                           IFeedbackToolsSuite feedbackToolsSuite,
                                           IVersionControlSystem versionControlSystem,
                                           IComponentSettingsProvider settingsProvider) : base(dispatcher)
        {
            mMessageDialog = messageDialog;
            mItemTypeSystem = itemTypeSystem;
            mSettingsProvider = settingsProvider;
            mFeedbackToolsSuite = feedbackToolsSuite;
            mFileContentService = fileContentService;
            mVersionControlSystem = versionControlSystem;

            // The tool becomes known to the suite as soon as the part is composed.
            mFeedbackToolsSuite.RegisterTool(this);

            // Must precede any CreateWindow call, because each window reads its settings from this
            // provider.
            mSettingsProvider.Initialize(ComponentName);
        }

        #endregion

        public bool CanPlayAudio(FileExtension extension)
        {
            return mItemTypeSystem.IsAudio(extension);
        }

        public bool CanPlayVideo(FileExtension extension)
        {
            return mItemTypeSystem.IsVideo(extension);
        }

        public void PlayVideo(IBaseItem item)
        {
            Play(FeedbackSupportingToolContext.ForItem(item), false);
        }

        public void PlayAudio(IBaseItem item)
        {
            Play(FeedbackSupportingToolContext.ForItem(item), true);
        }

        public void PlayVideo(FilePath filePath)
        {
            Play(FeedbackSupportingToolContext.ForFilePath(filePath), false);
        }

        public void PlayAudio(FilePath filePath)
        {
            Play(FeedbackSupportingToolContext.ForFilePath(filePath), true);
        }

        /// <summary>
        /// The only public entry point that opens in feedback mode; it is always treated as video.
        /// </summary>
        public void PlayVideoWithFeedback(IBaseItem item)
        {
            Play(FeedbackSupportingToolContext.ForItem(item), false, true);
        }

        #region IFeedbackTool

        /// <summary>
        /// Only video formats count here, so audio files never get this feedback tool even though
        /// PlayAudio exists.
        /// </summary>
        bool IFeedbackTool.Supports(FileExtension format)
        {
            return mItemTypeSystem.IsVideo(format);
        }

        bool IFeedbackTool.Supports(FeedbackState feedbackState)
        {
            // Video-frame contexts are accepted for any file type; entity contexts only
            // when the target file resolves to a video extension.
            return feedbackState.CurrentContext.Type == FeedbackContextType.VideoFrame ||
                   (feedbackState.CurrentContext.Type == FeedbackContextType.Entity &&
                    mItemTypeSystem.IsVideo(feedbackState.CurrentContext.ContextSource.GetTargetFileName(feedbackState.Target).Extension));
        }

        Task IFeedbackTool.OpenAsync(FeedbackTarget target)
        {
            // Play creates a WPF window, so it is sent to the dispatcher; the returned task comes
            // from SendWorkAsync.
            return mDispatcher.SendWorkAsync(() => Play(FeedbackSupportingToolContext.FromFeedbackTarget(target), false, true), DispatcherPriority.Normal);
        }

        Task IFeedbackTool.OpenAsync(FeedbackState feedbackState)
        {
            // Same path as above, but the state is forwarded to the window's Play as its last
            // argument.
            return mDispatcher.SendWorkAsync(() => Play(FeedbackSupportingToolContext.FromFeedbackTarget(feedbackState.Target), false, true, feedbackState), DispatcherPriority.Normal);
        }

        #endregion

        private void Play(FeedbackSupportingToolContext context, bool isAudio, bool isInFeedbackMode = false, FeedbackState feedbackState = null)
        {
            if (!IsContentAvailableOnDisk(context))
            {
                // The error dialog is not awaited. No window is created, and nothing already open
                // is touched.
                mMessageDialog.ShowErrorAsync("The content of the asset is not available on disk");
                return;
            }

            // Runs only after the disk check passes, so a failed request leaves any current player
            // as it was.
            CloseIfAlreadyOpened();

            var window = CreateWindow();
            // The base class learns of the window before playback begins.
            OnToolOpened(window);

            window.Play(context, isAudio, isInFeedbackMode, feedbackState);
        }

        private VideoPlayerWindow CreateWindow()
        {
            var window = new VideoPlayerWindow(mMessageDialog, mItemTypeSystem, mFeedbackToolsSuite, mVersionControlSystem)
            {
                Owner = Application.Current.MainWindow
            };

            window.InitializeSettings(mSettingsProvider);

            return window;
        }

        private bool IsContentAvailableOnDisk(FeedbackSupportingToolContext context)
        {
            switch (context.Type)
            {
                case FeedbackSupportingToolContextType.Item:
                    return mFileContentService.IsContentAvailableOnDisk(context.Item.FilePath);
                case FeedbackSupportingToolContextType.File:
                    return mFileContentService.IsContentAvailableOnDisk(context.FilePath);
                // Version contexts are checked by their own FilePath, not by an item's path.
                case FeedbackSupportingToolContextType.ItemVersion:
                    return mFileContentService.IsContentAvailableOnDisk(context.FilePath);
                // Any other context type skips the disk check and is played directly.
                default:
                    return true;
            }
        }
    }
}
