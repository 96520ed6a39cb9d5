/*
 * Abstract view model for one revision row in a virtualized grid: it shows the revision's
 * formatted fields, tracks whether the revision's content can be reviewed, and opens its previews.
 * The review status is worked out when the row's view loads, but only while it is still None, by
 * asking the version control system whether the content is available or downloading. An async lock
 * keeps these checks from overlapping. Start and finish events of version control actions are
 * queued onto the dispatcher, where they recheck the status or mark it Failed for this item's
 * downloads. Subclasses supply RevisionDetails and ReviewAsync, and the event subscriptions made
 * in the constructor are removed in OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Components.Lightbox;
using Connecter.Components.ModelsVisualizer;
using Connecter.Components.VideoPlayer;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Threading;
using Connecter.ViewModels.Previews;
using sybelio;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.VersionControl
{
    abstract class VersionViewModelBase : VirtualizedDataGridRowViewModelBase, IOrderable
    {
        protected readonly IItemTypeSystem mItemTypeSystem;
        protected readonly IDispatcherService mDispatcherService;
        protected readonly IVersionControlSystem mVersionControlSystem;
        protected readonly ILightboxPresenterService mLightboxPresenterService;
        protected readonly IVideoPlayerPresenterService mVideoPlayerPresenterService;
        protected readonly IModelsVisualizerPresenterService mModelsVisualizerPresenterService;
        protected readonly CancellationToken mCancellation;

        protected readonly IBaseItem mItem;
        readonly IRevision mRevision;

        /// <summary>
        /// Built on the first OpenPreviewInLightbox call and reused afterwards, with null meaning
        /// not built yet. An empty array means it was built but no preview downloaded successfully,
        /// and it is then never rebuilt.
        /// </summary>
        IEnumerable<LightboxFileData> mFullSizePreviewsForLightboxCache;

        protected double mOrderingPriority;
        protected string mDescription;
        ReviewStatus mReviewStatus;
        string mTooltipMessage;
        bool mIsContentMissing;

        /// <summary>
        /// Passed to both availability queries in CheckReviewStatusAsync, so the subclass decides
        /// which revision's content the status describes.
        /// </summary>
        protected abstract IRevisionDetails RevisionDetails { get; }

        /// <summary>
        /// Run by ReviewCommand without being awaited.
        /// </summary>
        internal abstract Task ReviewAsync();

        public double OrderingPriority
        {
            get
            {
                return mOrderingPriority;
            }

            set
            {
                // Equal values return early, so no PropertyChanged is raised for a no-op
                // assignment; the other setters in this class follow the same rule.
                if (mOrderingPriority == value)
                    return;

                mOrderingPriority = value;
                OnPropertyChanged("OrderingPriority");
            }
        }

        public string Size
        {
            get
            {
                return FileAttributesFormatter.FormatFileSize(mRevision.FileSize);
            }
        }

        public string DateAdded
        {
            get
            {
                return DateTimeFormatter.Format(mRevision.Timestamp.ToLocalTime());
            }
        }

        public string User
        {
            get
            {
                return mRevision.Publisher.Name;
            }
        }

        public string Filename
        {
            get
            {
                return mRevision.FileName.ToString();
            }
        }

        public PreviewThumbnailViewModel ThumbnailViewModel { get; protected set; }

        public string Description
        {
            get
            {
                return mDescription;
            }

            set
            {
                if (String.Equals(mDescription, value))
                    return;

                mDescription = value;
                OnPropertyChanged("Description");
            }
        }

        public ReviewStatus ReviewStatus
        {
            get
            {
                return mReviewStatus;
            }

            set
            {
                if (mReviewStatus == value)
                    return;

                mReviewStatus = value;
                OnPropertyChanged("ReviewStatus");

                // Runs after the ReviewStatus notification, so bindings see the new status before
                // the tooltip changes.
                OnReviewStatusChanged();
            }
        }

        void OnReviewStatusChanged()
        {
            // Only Failed carries a message; any other status, including Checking on a later
            // retry, clears it.
            if (ReviewStatus == ReviewStatus.Failed)
            {
                TooltipMessage = "Downloading content for review has failed";
            }
            else
            {
                TooltipMessage = null;
            }
        }

        public string TooltipMessage
        {
            get
            {
                return mTooltipMessage;
            }

            set
            {
                if (String.Equals(mTooltipMessage, value))
                    return;

                mTooltipMessage = value;
                OnPropertyChanged("TooltipMessage");
            }
        }

        public bool IsContentMissing
        {
            get
            {
                return mIsContentMissing;
            }

            set
            {
                if (mIsContentMissing == value)
                    return;

                mIsContentMissing = value;
                OnPropertyChanged("IsContentMissing");
            }
        }

        public string PreviewsCountText
        {
            get
            {
                // Previews is enumerated on every read. With 3 previews this returns "+2", and
                // with 0 or 1 it returns null so nothing is shown.
                int count = mRevision.Previews.Count();
                if (count <= 1)
                    return null;

                return String.Format("+{0}", count - 1);
            }
        }

        public DelegateCommand ReviewCommand { get; private set; }

        void ReviewCommandAction()
        {
            // The returned task is dropped, so completion and errors of ReviewAsync are not
            // observed here.
            ReviewAsync();
        }

        /// <summary>
        /// Serializes CheckReviewStatusAsync so a check started by a view load and one started by
        /// an action event cannot interleave their status writes.
        /// </summary>
        readonly AsyncLock mCheckReviewStatusLock = new AsyncLock();

        public VersionViewModelBase(IItemTypeSystem itemTypeSystem, IDispatcherService dispatcherService, IVersionControlSystem versionControlSystem, ILightboxPresenterService lightboxPresenterService, IVideoPlayerPresenterService videoPlayerPresenterService, IModelsVisualizerPresenterService modelsVisualizerPresenterService, IBaseItem item, IRevision revision, CancellationToken cancellation)
        {
            mItemTypeSystem = itemTypeSystem;
            mDispatcherService = dispatcherService;
            mVersionControlSystem = versionControlSystem;
            mLightboxPresenterService = lightboxPresenterService;
            mVideoPlayerPresenterService = videoPlayerPresenterService;
            mModelsVisualizerPresenterService = modelsVisualizerPresenterService;
            mCancellation = cancellation;

            mItem = item;
            mRevision = revision;
            mDescription = revision.Description;

            ReviewCommand = new DelegateCommand(ReviewCommandAction);

            // These subscriptions keep this instance reachable from the version control system
            // until OnDispose removes them.
            mVersionControlSystem.ActionStarted += OnVersionControlSystemActionStartedEventHandler;
            mVersionControlSystem.ActionFinished += OnVersionControlSystemActionFinishedEventHandler;
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            // ThumbnailViewModel has a protected setter and may never have been assigned by a
            // subclass.
            if (ThumbnailViewModel != null)
            {
                ThumbnailViewModel.LoadThumbnailIfNotLoaded();
            }

            // Runs on every view load, but the check itself is skipped once any status other than
            // None is set.
            CheckReviewStatusIfNecessary();
        }

        void CheckReviewStatusIfNecessary()
        {
            // Don't check review status if status is already known
            if (ReviewStatus != ReviewStatus.None)
                return;

            // Started without awaiting; the lock inside orders it against other checks.
            CheckReviewStatusAsync();
        }

        async Task CheckReviewStatusAsync(bool skipCheckingStatus = false)
        {
            // The lock is taken before Checking is set, so a waiting call cannot change the status
            // while another check is still running.
            var releaser = await mCheckReviewStatusLock.AcquireLockAsync();
            using (releaser)
            {
                // Event handlers pass true, so the row keeps its current status while the re-query
                // runs instead of switching to Checking.
                if (!skipCheckingStatus)
                {
                    ReviewStatus = ReviewStatus.Checking;
                }

                try
                {
                    // Determine whether the item is eligable for review (contains an image or a video)
                    bool isEligableForReview = await mVersionControlSystem.IsFileContentAvailablForReviewAsync(mItem, RevisionDetails, mCancellation);
                    // Available wins over any download state. The early return still leaves the
                    // using block, which releases the lock.
                    if (isEligableForReview)
                    {
                        ReviewStatus = ReviewStatus.Available;
                        return;
                    }

                    bool isDownloading = await mVersionControlSystem.IsDownloadingContentForAsync(mItem, RevisionDetails, mCancellation);
                    if (isDownloading)
                    {
                        ReviewStatus = ReviewStatus.Downloading;
                    }
                    else
                    {
                        // None here means neither available nor downloading, and the next view
                        // load will check again.
                        ReviewStatus = ReviewStatus.None;
                    }
                }
                catch (OperationCanceledException)
                {
                    // Cancellation resets to None rather than Failed, so a later load retries the
                    // check.
                    ReviewStatus = ReviewStatus.None;
                }
                catch (Exception ex)
                {
                    // Logging is pushed to the thread pool; the status falls back to None, exactly
                    // as for cancellation.
                    Task.Run(() => Log.Error(ex, "Error while checking review status"));
                    ReviewStatus = ReviewStatus.None;
                }
            }
        }

        bool IsDownloadContentActionForCurrentItem(IVersionControlItemAction action)
        {
            // Reference equality means the action must carry the very same IBaseItem instance, not
            // an equal copy. Only UpdateFileContentToVersion actions count as content downloads.
            return ReferenceEquals(action.Item, mItem) &&
                   action.Type == VersionControlActionType.UpdateFileContentToVersion;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. It returns before the previews
        /// finish downloading on the first call.
        /// </summary>
        protected async void OpenPreviewInLightbox()
        {
            if (mRevision.Previews.Any())
            {
                if (mFullSizePreviewsForLightboxCache == null)
                {
                    var previewsForLightbox = new List<LightboxFileData>();

                    // Previews are downloaded one at a time. A failed download is skipped, so the
                    // cache can hold fewer entries than Previews.
                    foreach (var preview in mRevision.Previews)
                    {
                        // The code after this await, including the presenter calls below,
                        // resumes on the captured context.
                        var fullSizeDownloadResult =
                            await mVersionControlSystem.GetPreviewContentAsync(mItem, preview, mCancellation);

                        if (fullSizeDownloadResult.IsSuccessful)
                        {
                            BitmapSource thumbnailImage = null;
                            // Image previews get a null thumbnail. Other types get a separately
                            // downloaded thumbnail when that download succeeds, or null when it
                            // fails.
                            if (!mItemTypeSystem.IsImage(preview.FileName.Extension))
                            {
                                var thumbnailResult = await mVersionControlSystem.GetPreviewThumbnailContentBytesAsync(mItem, preview, mCancellation);
                                if (thumbnailResult.IsSuccessful)
                                {
                                    thumbnailImage = BitmapSourceFactory.FromBytes(thumbnailResult.ContentBytes);
                                }
                            }

                            previewsForLightbox.Add(new LightboxFileData(fullSizeDownloadResult.FilePath, thumbnailImage));                            
                        }
                    }

                    // The result is cached even when empty.
                    mFullSizePreviewsForLightboxCache = previewsForLightbox.ToArray();
                }

                if (mFullSizePreviewsForLightboxCache != null && mFullSizePreviewsForLightboxCache.Any())
                {
                    // Only a single non-image preview gets custom handling. The models visualizer
                    // is tried first, then video, then audio, and the first match wins. With one
                    // video file this calls PlayVideoAsync. With two files, or one that nothing
                    // can handle, it falls through to the lightbox.
                    if (mFullSizePreviewsForLightboxCache.Count() == 1)
                    {
                        LightboxFileData fileData = mFullSizePreviewsForLightboxCache.First();

                        // don't show files that can be previewed in a custom way
                        if (!mItemTypeSystem.IsImage(fileData.FilePath.FileExtension))
                        {
                            if (mModelsVisualizerPresenterService.CanVisualize(fileData.FilePath.FileExtension))
                            {
                                mModelsVisualizerPresenterService.VisualizeAsync(fileData.FilePath);
                                return;
                            }

                            if (mVideoPlayerPresenterService.CanPlayVideo(fileData.FilePath.FileExtension))
                            {
                                mVideoPlayerPresenterService.PlayVideoAsync(fileData.FilePath);
                                return;
                            }

                            if (mVideoPlayerPresenterService.CanPlayAudio(fileData.FilePath.FileExtension))
                            {
                                mVideoPlayerPresenterService.PlayAudioAsync(fileData.FilePath);
                                return;
                            }
                        }
                    }

                    var sequence = new LightboxFilesSequence(mFullSizePreviewsForLightboxCache.ToImmutableArray(), false);

                    mLightboxPresenterService.ShowAsync(sequence);
                }
            }
        }

        protected virtual void OnVersionControlActionFinished(IVersionControlItemAction action)
        {
        }

        void OnVersionControlSystemActionStartedEventHandler(object sender, SingleValueEventArgs<IVersionControlItemAction> e)
        {
            var action = e.Value;
            // The check runs through the dispatcher's queue rather than on the thread that raised
            // the event, so status changes happen where the dispatcher executes work.
            mDispatcherService.QueueWorkAsync(() =>
            {
                if (IsDownloadContentActionForCurrentItem(action))
                {
                    // A download of this item has begun, so the status is re-queried and can
                    // become Downloading.
                    CheckReviewStatusAsync(skipCheckingStatus: true);
                }
            });
        }

        void OnVersionControlSystemActionFinishedEventHandler(object sender, SingleValueEventArgs<IVersionControlItemAction> e)
        {
            var action = e.Value;
            mDispatcherService.QueueWorkAsync(() =>
            {
                if (IsDownloadContentActionForCurrentItem(action))
                {
                    // A failed download sets Failed directly without querying, and that also sets
                    // the tooltip message. A later successful finish reruns the check and clears
                    // it.
                    if (action.Status == ActionExecutionStatus.Failed)
                    {
                        ReviewStatus = ReviewStatus.Failed;
                    }
                    else
                    {
                        CheckReviewStatusAsync(skipCheckingStatus: true);
                    }
                }

                // Subclasses are notified of every finished action, not only this item's
                // downloads, and only after the status handling above.
                OnVersionControlActionFinished(e.Value);
            });
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // Only the event subscriptions are removed; work already queued on the dispatcher by
            // these handlers is not cancelled here.
            mVersionControlSystem.ActionStarted -= OnVersionControlSystemActionStartedEventHandler;
            mVersionControlSystem.ActionFinished -= OnVersionControlSystemActionFinishedEventHandler;
        }
    }
}
