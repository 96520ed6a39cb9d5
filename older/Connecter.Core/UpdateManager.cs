/*
 * Drives an automatic updater backend. Initialize either takes up an update the backend is closing
 * to install, or loads metadata and starts a periodic check timer. CheckForUpdate allows one check
 * at a time, guarded by mIsRunning under mLock. Each result handler calls OnUpdateCheckFinished,
 * which clears that flag and completes the TaskCompletionSource that Wait blocks on. Backend
 * events set CurrentState in some cases and are raised again as this class's events through the
 * dispatcher.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Controls;
using Connecter.Messaging;
using Connecter.Services;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using wyDay.Controls;
using SuccessArgs = wyDay.Controls.SuccessArgs;
using SuccessHandler = wyDay.Controls.SuccessHandler;

namespace Connecter
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IUpdateManager))]
    internal class UpdateManager : IUpdateManager
    {
        #region events

        public event EventHandler UpdateAvailable;
        public event EventHandler UpToDate;
        public event EventHandler ReadyToBeInstalled;
        public event EventHandler UpdateSuccessful;
        public event EventHandler CheckingFailed;
        public event EventHandler DownloadingFailed;
        public event EventHandler ExtractingFailed;
        public event EventHandler UpdateFailed;
        public event EventHandler CloseAppNow;

        #endregion

        #region public properties

        public UpdateState CurrentState
        {
           get; private set;
        }

        public string CurrentVersion
        {
            get { return mUpdater.Version; }
        }

        #endregion

        #region fields

        private const int UpdatesCheckIntervalInHours = 12;
        private const string mGUID = "b963ad37-a2d5-4607-b150-3061b8b506ce";

        private readonly AutomaticUpdaterBackend mUpdater;
        private readonly IDispatcherService mDispatcher;
        private readonly IMessageMediator mMessageMediator;
        private readonly INotificationsQueue mNotificationsQueue;
        private readonly ILog mLog;
        private readonly object mLock = new object();

        /// <summary>
        /// Keeps the timer referenced. An unreferenced System.Threading.Timer can be garbage
        /// collected and stop firing.
        /// </summary>
        private Timer mTimer;
        private bool mIsInitialized;
        private bool mIsRunning;
        /// <summary>
        /// Non-null only while a check runs. CheckForUpdate creates it, and OnUpdateCheckFinished
        /// completes and clears it.
        /// </summary>
        private TaskCompletionSource<bool> mTaskCompeletionSource;

        #endregion

        #region constructor

        [ImportingConstructor]
        public UpdateManager(IDispatcherService dispatcher, IMessageMediator messageMediator, INotificationsQueue notificationsQueue)
        {
            mDispatcher = dispatcher;
            mNotificationsQueue = notificationsQueue;
            mMessageMediator = messageMediator;
            mLog = Log.GetLogger();

            mUpdater = new AutomaticUpdaterBackend(true);
            mUpdater.GUID = mGUID;
            // The handlers are attached in the constructor, before Initialize, so they are already
            // in place for anything the backend raises during Initialize.
            mUpdater.CloseAppNow += OnUpdaterCloseAppNow;
            mUpdater.BeforeChecking += OnUpdaterBeforeChecking;
            mUpdater.BeforeDownloading += OnUpdaterBeforeDownloading;
            mUpdater.BeforeExtracting += OnUpdaterBeforeExtracting;
            mUpdater.UpdateAvailable += OnUpdaterUpdateAvailable;
            mUpdater.UpToDate += OnUpdaterUpToDate;
            mUpdater.ReadyToBeInstalled += OnUpdaterReadyToBeInstalled;
            mUpdater.UpdateSuccessful += OnUpdaterUpdateSuccessful;
            mUpdater.CheckingFailed += OnUpdaterCheckingFailed;
            mUpdater.DownloadingFailed += OnUpdaterDownloadingFailed;
            mUpdater.ExtractingFailed += OnUpdaterExtractingFailed;
            mUpdater.UpdateFailed += OnUpdaterUpdateFailed;
        }

        #endregion

        #region public methods

        public UpdateState Initialize(string applicationPath)
        {
            mUpdater.Initialize(applicationPath);
            bool closingForUpdateInstall = mUpdater.ClosingForInstall;
            LogDebug("UpdateStepOn - " + mUpdater.UpdateStepOn);
            LogDebug("LastCheckDate - " + mUpdater.LastCheckDate);
            LogDebug("ClosingForInstall - " + closingForUpdateInstall);
            // While the backend is closing to install, no metadata is loaded and no timer starts.
            // Pending responses are flushed later through the dispatcher at DataBind priority
            // instead of now.
            if (closingForUpdateInstall)
            {
                CurrentState = UpdateState.ReadyToBeInstalled;
                mDispatcher.BeginInvoke(mUpdater.FlushResponses, DispatcherPriority.DataBind);
            }
            else
            {
                // AppLoaded runs before FlushResponses, and the timer starts only after both.
                LoadUpdaterMetainfo();
                mUpdater.FlushResponses();
                StartUpdatesCheckTimer();
            }
            // Holds whatever a handler has set by now, or the enum's default if none has run.
            return CurrentState;
        }

        public void CheckForUpdate()
        {
            // The test and the set of mIsRunning happen under one lock, so the timer thread and
            // another caller cannot both start a check. A second call while a check runs returns
            // at once.
            lock(mLock)
            {
                if (mIsRunning)
                    return;
                mIsRunning = true;
                // OnUpdateCheckFinished nulls the source, so a new one is normally created for
                // each check.
                if (mTaskCompeletionSource == null)
                {
                    mTaskCompeletionSource = new TaskCompletionSource<bool>();
                }
            }

            bool started;
            try
            {
                started = mUpdater.ForceCheckForUpdate(true);
            }
            catch
            {
                OnUpdateCheckFinished();
                throw;
            }
            // False means no check began, so no result handler will run. Finishing here releases
            // the flag and any Wait.
            if (!started)
                OnUpdateCheckFinished();
        }

        /// <summary>
        /// Blocks for at most 5 seconds until the running check reaches a result handler, and
        /// returns at once if no check runs. The source is read under the lock but awaited outside
        /// it, because OnUpdateCheckFinished needs that lock to complete it. A timeout just
        /// returns.
        /// </summary>
        public void Wait()
        {
            TaskCompletionSource<bool> taskCompletionSource = null;
            lock (mLock)
            {
                if (mIsRunning)
                {
                    taskCompletionSource = mTaskCompeletionSource;
                }
            }
            if (taskCompletionSource != null)
            {
                taskCompletionSource.Task.Wait(TimeSpan.FromSeconds(5));
            }
        }

        #endregion

        #region private methods

        private void StartUpdatesCheckTimer()
        {
            try
            {
                TimeSpan interval = TimeSpan.FromHours(UpdatesCheckIntervalInHours);
                // Due time and period are both 12 hours, so the first scheduled check comes 12
                // hours after start, not immediately.
                mTimer = new Timer(OnUpdateCheckTimerElapsedEventHandler, null, interval, interval);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while starting updates check timer");
            }
        }

        private void LoadUpdaterMetainfo()
        {
            mUpdater.AppLoaded();
            mLog.Info("UpdateManager has successfully loaded metainfo, current version is: {0}, last check was on: {1}, update step is on: {2}", mUpdater.Version, mUpdater.LastCheckDate, mUpdater.UpdateStepOn);
            mIsInitialized = true;
        }

        private void LogDebug(string what)
        {
            mLog.Info(what);
        }

        /// <summary>
        /// Several handlers can fire for one check. Only the first call completes the source, and
        /// later calls find mIsRunning false and do nothing.
        /// </summary>
        private void OnUpdateCheckFinished()
        {
            lock (mLock)
            {
                if (mIsRunning)
                {
                    mIsRunning = false;
                    var src = mTaskCompeletionSource;
                    mTaskCompeletionSource = null;
                    src.SetResult(true);
                }
            }
        }

        #region log only

        private void OnUpdaterBeforeChecking(object sender, BeforeArgs e)
        {
            LogDebug("BeforeChecking event, UpdateStepOn - " + mUpdater.UpdateStepOn);
        }

        private void OnUpdaterBeforeDownloading(object sender, BeforeArgs e)
        {
            LogDebug("BeforeDownloading event, UpdateStepOn - " + mUpdater.UpdateStepOn);
        }

        private void OnUpdaterBeforeExtracting(object sender, BeforeArgs e)
        {
            LogDebug("BeforeExtracting event, UpdateStepOn - " + mUpdater.UpdateStepOn);
        }

        #endregion

        #endregion

        #region event handlers

        /// <summary>
        /// Runs on a thread-pool thread. Exceptions are logged here because an unhandled exception
        /// in a timer callback ends the process.
        /// </summary>
        private void OnUpdateCheckTimerElapsedEventHandler(object state)
        {
            try
            {
                CheckForUpdate();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while starting updates checks");
            }
        }

        /// <summary>
        /// Leaves CurrentState as it was.
        /// </summary>
        private void OnUpdaterUpdateAvailable(object sender, EventArgs e)
        {
            mLog.Info("UpdateAvailable event, UpdateStepOn - " + mUpdater.UpdateStepOn);
            OnUpdateCheckFinished();
            // Copying the delegate to a local before the null test means that unsubscribing in the
            // meantime cannot cause a null invocation. The event is then raised asynchronously on
            // the dispatcher.
            EventHandler theEvent = UpdateAvailable;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, e));
        }

        private void OnUpdaterUpToDate(object sender, SuccessArgs e)
        {
            LogDebug("UpToDate event, UpdateStepOn - " + mUpdater.UpdateStepOn);
            mLog.Info("UpToDate, version: " + e.Version);
            CurrentState = UpdateState.UpToDate;
            OnUpdateCheckFinished();
            EventHandler theEvent = UpToDate;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, EventArgs.Empty));
        }

        private void OnUpdaterReadyToBeInstalled(object sender, EventArgs e)
        {
            LogDebug("ReadyToBeInstalled event, UpdateStepOn - " + mUpdater.UpdateStepOn);
            CurrentState = UpdateState.ReadyToBeInstalled;
            OnUpdateCheckFinished();
            EventHandler theEvent = ReadyToBeInstalled;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, e));
            // A failure to queue the notification is logged and swallowed, so it cannot affect the
            // event already dispatched above.
            try
            {
                // Choosing Restart sends RestartApplication through the mediator.
                INotification notification = new Notification("Update is available", new NotificationAction("Restart", () => mMessageMediator.SendMessage(MediatorActionMessages.RestartApplication)), null);
                mNotificationsQueue.PushNotification(notification);
            }
            catch (Exception ex)
            {
                mLog.Error(ex, "Error while trying to push update is available notification");
            }
        }

        private void OnUpdaterUpdateSuccessful(object sender, SuccessArgs e)
        {
            LogDebug("UpdateSuccessful event, UpdateStepOn - " + mUpdater.UpdateStepOn);
            mLog.Info("UpdateSuccessful, version: " + e.Version);
            OnUpdateCheckFinished();
            EventHandler theEvent = UpdateSuccessful;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, EventArgs.Empty));
        }

        private void OnUpdaterCheckingFailed(object sender, FailArgs e)
        {
            mLog.Error("CheckingFailed, error: " + e.ErrorMessage);
            CurrentState = UpdateState.CheckingFailed;
            OnUpdateCheckFinished();
            EventHandler theEvent = CheckingFailed;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, EventArgs.Empty));
        }

        private void OnUpdaterDownloadingFailed(object sender, FailArgs e)
        {
            mLog.Error("DownloadingFailed, error: " + e.ErrorMessage);
            CurrentState = UpdateState.DownloadingFailed;
            OnUpdateCheckFinished();
            EventHandler theEvent = DownloadingFailed;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, EventArgs.Empty));
        }

        private void OnUpdaterExtractingFailed(object sender, FailArgs e)
        {
            mLog.Error("ExtractingFailed, error: " + e.ErrorMessage);
            CurrentState = UpdateState.DownloadingFailed;
            OnUpdateCheckFinished();
            EventHandler theEvent = ExtractingFailed;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, EventArgs.Empty));
        }

        private void OnUpdaterUpdateFailed(object sender, FailArgs e)
        {
            mLog.Error("UpdateFailed, error: " + e.ErrorMessage);
            OnUpdateCheckFinished();
            EventHandler theEvent = UpdateFailed;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, EventArgs.Empty));
        }

        /// <summary>
        /// Clears the running state before forwarding, so a pending Wait returns before the app
        /// closes.
        /// </summary>
        private void OnUpdaterCloseAppNow(object sender, EventArgs e)
        {
            LogDebug("CloseAppNow");
            OnUpdateCheckFinished();
            EventHandler theEvent = CloseAppNow;
            if (theEvent != null)
                mDispatcher.BeginInvoke(() => theEvent(this, e));
        }

        #endregion
    }
}
