/*
 * Runs one automatic preview-assignment pass as soon as it is constructed and exposes its progress
 * for binding. The constructor starts a one-second DispatcherTimer and a Stopwatch for the
 * elapsed-time label. RunAutoAssignPreviews then picks the directories, either all root
 * repositories or the selected one. FindItemPreviews starts the asynchronous matcher with a new
 * PreviewsMatchProgress whose callback updates the counters. Pause, continue and cancel act on
 * that progress object. Finished, cancelled and errored all pass through OnAutoAssignStopped,
 * which stops the timing and disposes the progress.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Components.AutoAssignPreviews;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    /// <summary>
    /// NonShared creation means each import gets a new instance, and therefore starts a new run.
    /// </summary>
    [Composition.ExportViewModel("AutoAssignPreviewsProcessingViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class AutoAssignPreviewsProcessingViewModel : AutoAssignPreviewsViewModelBase
    {
        private readonly IItemPreviewsMatchSettings mMatchSettings;
        private readonly IRootRepositoriesContainer mRepositoriesContainer;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IItemPreviewsMatcher mItemPreviewsMatchManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly Stopwatch mStopwatch;
        private readonly DispatcherTimer mTimer;

        /// <summary>
        /// Cancelled and cleared by the Cancel command.
        /// </summary>
        private CancellationTokenSource mSupplyRootRepositoriesTokenSource;
        /// <summary>
        /// Starts as a placeholder with an empty callback and is replaced in FindItemPreviews.
        /// Pause and Cancel act on whichever instance is current.
        /// </summary>
        private PreviewsMatchProgress mMatchProgress;
        
        #region Status properties

        public string OverallTime
        {
            get { return mOverallTime; }
            set
            {
                if (string.Equals(mOverallTime, value)) return;
                mOverallTime = value;
                OnPropertyChanged(nameof(OverallTime));
            }
        }

        private string mOverallTime;

        public int All3DFilesCount
        {
            get { return mAll3DFilesCount; }
            set
            {
                if (mAll3DFilesCount == value) return;
                mAll3DFilesCount = value;
                OnPropertyChanged(nameof(All3DFilesCount));
            }
        }

        private int mAll3DFilesCount;

        public int AssignedPreviewsCount
        {
            get { return mAssignedPreviewsCount; }
            set
            {
                if (mAssignedPreviewsCount == value) return;
                mAssignedPreviewsCount = value;
                OnPropertyChanged(nameof(AssignedPreviewsCount));
            }
        }

        private int mAssignedPreviewsCount;

        public int Matched3DFileCount
        {
            get { return mMatched3DFileCount; }
            set
            {
                if (mMatched3DFileCount == value) return;
                mMatched3DFileCount = value;
                OnPropertyChanged(nameof(Matched3DFileCount));
            }
        }

        private int mMatched3DFileCount;

        public AutoAssignPreviewsState AutoAssignPreviewsState
        {
            get { return mAutoAssignPreviewsState; }
            set
            {
                if (mAutoAssignPreviewsState == value) return;
                mAutoAssignPreviewsState = value;
                OnPropertyChanged(nameof(AutoAssignPreviewsState));
            }
        }

        private AutoAssignPreviewsState mAutoAssignPreviewsState;

        public string PauseButtonName
        {
            get { return mPauseButtonName; }
            set
            {
                if (string.Equals(mPauseButtonName, value)) return;
                mPauseButtonName = value;
                OnPropertyChanged(nameof(PauseButtonName));
            }
        }

        private string mPauseButtonName;

        #region State values

        /// <summary>
        /// These setters ignore the assigned value, except IsPaused. Assigning anything to
        /// IsFinished, IsCancelled or IsErrored moves to that state and stops the timing.
        /// </summary>
        private bool IsRunning
        {
            get { return AutoAssignPreviewsState == AutoAssignPreviewsState.Running; }
            set { AutoAssignPreviewsState = AutoAssignPreviewsState.Running; }
        }

        private bool IsFinished
        {
            get { return AutoAssignPreviewsState == AutoAssignPreviewsState.Finished; }
            set
            {
                AutoAssignPreviewsState = AutoAssignPreviewsState.Finished;
                OnAutoAssignStopped();
            }
        }

        private bool IsCancelled
        {
            get { return AutoAssignPreviewsState == AutoAssignPreviewsState.Cancelled; }
            set
            {
                AutoAssignPreviewsState = AutoAssignPreviewsState.Cancelled;
                OnAutoAssignStopped();
            }
        }

        private bool IsPaused
        {
            get { return AutoAssignPreviewsState == AutoAssignPreviewsState.Paused; }
            // True pauses. False returns to Running without stopping the timing.
            set
            {
                if (value)
                {
                    AutoAssignPreviewsState = AutoAssignPreviewsState.Paused;
                    return;
                }
                IsRunning = true;
            }
        }

        private bool IsErrored
        {
            get { return AutoAssignPreviewsState == AutoAssignPreviewsState.Errored; }
            set
            {
                AutoAssignPreviewsState = AutoAssignPreviewsState.Errored;
                OnAutoAssignStopped();
            }
        }

        /// <summary>
        /// Any state other than None counts as started, including the terminal ones.
        /// </summary>
        private bool HasStarted => AutoAssignPreviewsState != AutoAssignPreviewsState.None;

        #endregion
        
        #endregion

        #region Command actions

        #region OK command action

        public ICommand OK => mOK;

        private readonly DelegateCommand mOK;

        private void OKAction()
        {
            RaiseCloseWindowRequest();
        }

        private bool CanOK()
        {
            return true;
        }

        #endregion

        #region Pause command action

        public ICommand Pause => mPause;

        private readonly DelegateCommand mPause;

        /// <summary>
        /// From paused, it restarts the stopwatch and resumes the progress. Otherwise it pauses
        /// only when the progress's Pause returns true, so the state, stopwatch and label change
        /// only when pausing took effect. The command does nothing before a run has begun or after
        /// it finished.
        /// </summary>
        private void PauseAction()
        {
            if (!HasStarted)
                return;

            if (IsFinished)
                return;
            if (IsPaused)
            {
                mStopwatch.Start();
                PauseButtonName = "Pause";
                IsPaused = false;
                mMatchProgress.Continue();
            }
            else if (mMatchProgress.Pause())
            {
                IsPaused = true;
                mStopwatch.Stop();
                PauseButtonName = "Continue";
            }
        }

        private bool CanPause()
        {
            return true;
        }
        #endregion

        #region Cancel command action

        public ICommand Cancel => mCancel;

        private readonly DelegateCommand mCancel;

        private void CancelAction()
        {
            // A paused run is resumed before it is cancelled. The window is asked to close
            // whatever the run's state.
            if (IsPaused)
                mMatchProgress.Continue();
            mMatchProgress?.Cancel();
            // cancel supply root repositories
            if (mSupplyRootRepositoriesTokenSource != null)
            {
                mSupplyRootRepositoriesTokenSource.Cancel();
                mSupplyRootRepositoriesTokenSource = null;
            }
            RaiseCloseWindowRequest();
        }

        private bool CanCancel()
        {
            return true;
        }

        #endregion

        #endregion

        /// <summary>
        /// Timing and the run start immediately. The commands are created before
        /// RunAutoAssignPreviews, which can finish at once when there are no directories or no
        /// selected repository.
        /// </summary>
        [ImportingConstructor]
        public AutoAssignPreviewsProcessingViewModel(IRootRepositoriesContainer repositoriesContainer, IItemPreviewsMatcher itemPreviewsMatchManager, IItemPreviewsMatchSettings matchSettings, ICurrentStateService currentStateService, IMessageDialog messageBox)
        {
            PauseButtonName = "Pause";
            mStopwatch = new Stopwatch();
            mTimer = new DispatcherTimer();
            mTimer.IsEnabled = true;
            mTimer.Interval = System.TimeSpan.FromSeconds(1.0);
            mTimer.Tick += OnTimerTickEventHandler;
            mTimer.Start();
            mStopwatch.Start();
            // Placeholder progress, replaced by the first call to FindItemPreviews.
            mMatchProgress = new PreviewsMatchProgress(match => { });
            AutoAssignPreviewsState = AutoAssignPreviewsState.None;
            mMatchSettings = matchSettings;
            mRepositoriesContainer = repositoriesContainer;
            mItemPreviewsMatchManager = itemPreviewsMatchManager;
            mCurrentStateService = currentStateService;
            mMessageDialog = messageBox;
            
            mOK = new DelegateCommand(OKAction, CanOK);
            mPause = new DelegateCommand(PauseAction, CanPause);
            mCancel = new DelegateCommand(CancelAction, CanCancel);

            IsRunning = true;
            mSupplyRootRepositoriesTokenSource = new CancellationTokenSource();
            RunAutoAssignPreviews();
        }

        private void RunAutoAssignPreviews()
        {
            AutoAssignPreviewsState = AutoAssignPreviewsState.Running;

            string[] directories;
            // AllFolders collects the full path of every root repository, while any other mode
            // uses only the selected repository. An empty container or no selection sets
            // IsFinished at once, leaving all counters at zero.
            if (mMatchSettings.RepositoryMode == Connecter.Components.AutoAssignPreviews.AutoAssignPreviewsRepositoryMode.AllFolders)
            {
                directories = mRepositoriesContainer.Select(r => r.DirectoryPath.FullPath).ToArray();
                if (!directories.Any())
                {
                    IsFinished = true;
                    return;
                }

                FindItemPreviews(directories);
            }
            else
            {
                IRepository repository = mCurrentStateService.SelectedRepository;
                if (repository == null)
                {
                    IsFinished = true;
                    return;
                }
                FindItemPreviews(repository.DirectoryPath.FullPath);
            }
        }

        private void FindItemPreviews(string directory)
        {
            FindItemPreviews(new[] {directory});
        }

        private void FindItemPreviews(IEnumerable<string> directories)
        {
            // The previous progress, placeholder or earlier, is disposed before a new one is made.
            // Each reported match adds 1 to All3DFilesCount. When the match has images it also
            // adds 1 to Matched3DFileCount and the image count to AssignedPreviewsCount; for
            // example, 3 images add 3.
            mMatchProgress.Dispose();
            mMatchProgress = new PreviewsMatchProgress(match =>
                {
                    All3DFilesCount++;
                    if (match.HasMatches)
                    {
                        Matched3DFileCount++;
                        AssignedPreviewsCount += match.MatchedImagesFullPaths.Count();
                    }
                }
                );

            // The continuations are tied to the progress's cancellation token. An error logs the
            // exception, sets the errored state, shows an error dialog and closes the window. A
            // cancellation sets the cancelled state, and completion sets the finished state.
            mItemPreviewsMatchManager.MatchPreviewsAsync(directories.ToDirectoryPaths(), mMatchSettings, mMatchProgress).CaptureContext(mMatchProgress.CancellationToken)
                .OnError(ex =>
                    {
                        Log.Error(ex, "Error while auto-assigning previews");
                        IsErrored = true;
                        mMessageDialog.ShowError(ex, "Error while assigning previews");
                        RaiseCloseWindowRequest();
                    }
                    )
                .OnCanceled(() =>
                    {
                        IsCancelled = true;
                    }
                    )
                .WhenDone(() =>
                    {
                        IsFinished = true;
                    }
                    );
        }

        /// <summary>
        /// Shared by every terminal state. Stopping both the timer and the stopwatch freezes the
        /// last shown elapsed time.
        /// </summary>
        private void OnAutoAssignStopped()
        {
            mTimer.Stop();
            mStopwatch.Stop();
            mMatchProgress?.Dispose();
        }

        /// <summary>
        /// The elapsed time is shown as hours:minutes:seconds plus " h"; for example, 65 seconds
        /// shows "00:01:05 h". The label is left unchanged while paused.
        /// </summary>
        private void OnTimerTickEventHandler(object sender, System.EventArgs e)
        {
            if (!IsPaused)
                OverallTime = mStopwatch.Elapsed.ToString(@"hh\:mm\:ss") + " h";
        }
    }
}
