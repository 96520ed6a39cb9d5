/*
 * Runs one duplicate search and shows its running time. A stopwatch and a one-second dispatcher
 * timer refresh OverallTime, while the finder is awaited with a progress object that also carries
 * cancellation. Whether the search succeeds, fails or is cancelled, the close request is raised.
 * StopProcess halts the timing and, unless the user cancelled, passes the found groups and the
 * elapsed time to the parent so it can show results.
 */
using sybelio;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Connecter;
using Connecter.Components.DuplicateAssetsFinder;
using Connecter.IO;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    internal class DuplicateAssetsFinderProcessViewModel : BaseViewModel, IDuplicateAssetsFinderProcessViewModel, INotifyPropertyChanged
    {
        private readonly DuplicateAssetsFinderMainViewModel mParent;
        private readonly DuplicateAssetsFinderSettings mSettings;
        private readonly IDuplicateAssetsFinder mFinder;
        private readonly Stopwatch mStopwatch;
        private readonly DispatcherTimer mTimer;
        private DuplicateAssetsFinderProgress mFinderProgress;
        /// <summary>
        /// Starts empty, so StopProcess hands over an empty list when the search failed or was
        /// cancelled.
        /// </summary>
        private List<DuplicateAssetsFinderResultsGroup> mDuplicateAssets = new List<DuplicateAssetsFinderResultsGroup>();
        private string mOverallTime;

        /// <summary>
        /// IsCanceled
        /// </summary>
        public bool IsCanceled
        {
            get;
            private set;
        }

        /// <summary>
        /// OverallTime
        /// </summary>
        public string OverallTime
        {
            get { return mOverallTime; }
            set
            {
                if (string.Equals(mOverallTime, value))
                    return;

                mOverallTime = value;
                OnPropertyChanged("OverallTime");
            }
        }

        private DelegateCommand mCancelProcessCommand;

        /// <summary>
        /// CancelProcessCommand
        /// </summary>
        public ICommand CancelProcessCommand
        {
            get { return mCancelProcessCommand; }
        }

        private void CancelProcessAction()
        {
            // The flag is set before cancelling, so StopProcess skips the results for this run.
            IsCanceled = true;
            CancelOperation();
        }

        private readonly ViewModelRequest mCloseProcessRequest;
        public IViewModelRequest CloseProcessRequest
        {
            get { return mCloseProcessRequest; }
        }

        public DuplicateAssetsFinderProcessViewModel(DuplicateAssetsFinderMainViewModel parent, DuplicateAssetsFinderSettings settings, IDuplicateAssetsFinder finder)
        {
            mParent = parent;
            mSettings = settings;
            mCancelProcessCommand = new DelegateCommand(CancelProcessAction);
            mCloseProcessRequest = new ViewModelRequest(this);

            mFinder = finder;

            IsCanceled = false;

            mStopwatch = new Stopwatch();

            mTimer = new DispatcherTimer();
            // Setting IsEnabled to true already starts a DispatcherTimer; ticks run on the
            // dispatcher of the thread that builds this view model.
            mTimer.IsEnabled = true;
            mTimer.Interval = TimeSpan.FromSeconds(1);
            mTimer.Tick += OnTimerTickEventHandler;
            mTimer.Start();

            mStopwatch.Start();

            // A match callback that does nothing; the object exists so CancelOperation and
            // StopProcess have a progress object before StartProcess runs.
            mFinderProgress = new DuplicateAssetsFinderProgress((match) => { });
        }

        public async Task StartProcess()
        {
            try
            {
                // The constructor's progress object is disposed and replaced, so each run gets a
                // fresh one.
                mFinderProgress.Dispose();

                mTimer.Start();
                // Reset and then Start put the elapsed time back to zero for this run, leaving out
                // the time between construction and start.
                mStopwatch.Reset();
                mStopwatch.Start();

                mFinderProgress = new DuplicateAssetsFinderProgress((match) => { });

                try
                {
                    // Cancellation ends quietly and other errors are logged; in either case
                    // mDuplicateAssets keeps its previous value, such as the initial empty list.
                    mDuplicateAssets = await mFinder.FindDuplicateAssetsAsync(mSettings, mFinderProgress);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error message");
                }
                finally
                {
                    // Raised in every case, so the process window is asked to close after success,
                    // cancellation and failure alike.
                    mCloseProcessRequest.Raise();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while starting duplicate assets finder tool plugin");
            }
        }

        /// <summary>
        /// Cancels the operation
        /// </summary>
        public void CancelOperation()
        {
            // Passes the cancel to the finder through the progress object given to
            // FindDuplicateAssetsAsync.
            mFinderProgress.Cancel();
        }

        /// <summary>
        /// StopProcess
        /// </summary>
        public void StopProcess()
        {
            mTimer.Stop();
            mStopwatch.Stop();

            if (mFinderProgress != null)
                mFinderProgress.Dispose();

            // A cancelled run ends here without results; otherwise results open with the elapsed
            // time, e.g. 75 seconds arrives as 00:01:15.
            if (!IsCanceled)
                mParent.ShowResults(mDuplicateAssets, mStopwatch.Elapsed);
        }

        private void OnTimerTickEventHandler(object sender, EventArgs e)
        {
            // The hh format shows only the hours component, so 75 seconds gives "00:01:15 h" and a
            // run of 25 hours would show 01.
            OverallTime = mStopwatch.Elapsed.ToString(@"hh\:mm\:ss") + " h";
        }
    }
}
