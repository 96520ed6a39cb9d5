using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using wyDay.Controls;

namespace Connecter
{
    /// <summary>
    /// Instanciable implementation of <see cref="IUpdateManager"/>.
    /// </summary>
    [Export(typeof(IUpdateManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once InconsistentNaming
    internal class UpdateManager : IUpdateManager
    {
        #region Constants

        /// <summary>
        /// Passed to the updater as its GUID at construction.
        /// </summary>
        private const string GUID = "b963ad37-a2d5-4607-b150-3061b8b506ce";
        /// <summary>
        /// Hours between scheduled checks, used as both the first delay and the period.
        /// </summary>
        private const int UpdatesCheckIntervalInHours = 12;
        /// <summary>
        /// Seconds the update popup stays visible.
        /// </summary>
        private const int PopupNotificationDelayInSeconds = 10;

        #endregion // Constants

        #region Fields

        private readonly AutomaticUpdaterBackend mUpdater;
        private readonly Services.IDispatcherService mDispatcher;
        private readonly Messaging.IMessageMediator mMessageMediator;
        private readonly INotificationsQueue mNotificationsQueue;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly sybelio.Diagnostics.ILog mLog;
        /// <summary>
        /// Guards mIsRunning and mTaskCompeletionSource, which are shared by caller threads, the
        /// timer and updater callbacks.
        /// </summary>
        private readonly object mLock = new object();
        private Timer mTimer;
        private bool mIsInitialized;
        private bool mIsRunning;
        private TaskCompletionSource<bool> mTaskCompeletionSource;

        #endregion // Fields

        #region Public properties

        /// <inheritdoc />
        public UpdateState CurrentState { get; private set; }

        #endregion // Public properties

        #region Public events

        /// <inheritdoc />
        public event EventHandler UpdateAvailable;

        /// <inheritdoc />
        public event EventHandler UpToDate;

        /// <inheritdoc />
        public event EventHandler ReadyToBeInstalled;

        /// <inheritdoc />
        public event EventHandler UpdateSuccessful;

        /// <inheritdoc />
        public event EventHandler CheckingFailed;

        /// <inheritdoc />
        public event EventHandler DownloadingFailed;

        /// <inheritdoc />
        public event EventHandler ExtractingFailed;

        /// <inheritdoc />
        public event EventHandler UpdateFailed;

        /// <inheritdoc />
        public event EventHandler CloseAppNow;

        #endregion // Public events

        #region Constructors

        /// <summary>
        /// Creates an instance of the <see cref="UpdateManager"/>.
        /// </summary>
        /// <param name="dispatcher">A <see cref="Services.IDispatcherService"/>.</param>
        /// <param name="messageMediator">A <see cref="Messaging.IMessageMediator"/>.</param>
        /// <param name="notificationsQueue">A <see cref="INotificationsQueue"/> implementation.</param>
        /// <param name="popupNotificationsQueue">A <see cref="IPopupNotificationsQueue"/> implementation.</param>
        [ImportingConstructor]
        public UpdateManager(Services.IDispatcherService dispatcher, Messaging.IMessageMediator messageMediator,
            INotificationsQueue notificationsQueue, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mDispatcher = dispatcher;
            mNotificationsQueue = notificationsQueue;
            mMessageMediator = messageMediator;
            mPopupNotificationsQueue = popupNotificationsQueue;

            mLog = sybelio.Diagnostics.Log.GetLogger();

            // Built before any handler is attached, and the handlers are attached before
            // Initialize runs, so no updater event is missed.
            mUpdater = new AutomaticUpdaterBackend(true)
            {
                GUID = GUID
            };

            //-------------------- events

            // triggered if downloading or some other error couldn't be resolved
            mUpdater.CloseAppNow += OnUpdaterCloseAppNow;

            // fires before every check
            mUpdater.BeforeChecking += OnUpdaterBeforeChecking;

            // called before every download
            mUpdater.BeforeDownloading += OnUpdaterBeforeDownloading;

            // called before every extracting
            mUpdater.BeforeExtracting += OnUpdaterBeforeExtracting;

            // fires when there is update available
            mUpdater.UpdateAvailable += OnUpdaterUpdateAvailable;

            // fires when the app is up to date
            mUpdater.UpToDate += OnUpdaterUpToDate;

            // called when update is ready to install
            mUpdater.ReadyToBeInstalled += OnUpdaterReadyToBeInstalled;

            // fires when the app has successfully updated
            mUpdater.UpdateSuccessful += OnUpdaterUpdateSuccessful;

            // fires when checking for updates has failed
            mUpdater.CheckingFailed += OnUpdaterCheckingFailed;

            // fires when downloading an update has failed
            mUpdater.DownloadingFailed += OnUpdaterDownloadingFailed;

            // fires when extracting an update has failed
            mUpdater.ExtractingFailed += OnUpdaterExtractingFailed;

            // generic "something" went wrong
            mUpdater.UpdateFailed += OnUpdaterUpdateFailed;
        }

        #endregion // Constructors

        #region Public methods

        /// <inheritdoc />
        public UpdateState Initialize(string applicationPath)
        {
            try
            {
                mUpdater.Initialize(applicationPath);

                // Read once so the logged value and the branch below see the same answer.
                var closingForInstall = mUpdater.ClosingForInstall;

                LogDebug("UpdateStepOn - " + mUpdater.UpdateStepOn);
                LogDebug("LastCheckDate - " + mUpdater.LastCheckDate);
                LogDebug("ClosingForInstall - " + closingForInstall);

                // The updater is closing the app to install, so no metainfo is loaded and no timer
                // is started. The responses are flushed later on the dispatcher at DataBind
                // priority, after the current UI work.
                if (closingForInstall)
                {
                    CurrentState = UpdateState.Ready;
                    mDispatcher.BeginInvoke(new Action(mUpdater.FlushResponses), DispatcherPriority.DataBind);
                }
                else
                {
                    // AppLoaded must come before FlushResponses, and both only run when the app is
                    // not closing for install.
                    LoadUpdaterMetainfo();

                    // flush the GUI responses
                    mUpdater.FlushResponses();

                    // start the update checks
                    StartUpdatesCheckTimer();
                }
            }
            catch (Exception ex)
            {
                // Logged on a pool thread so the error path does not block the caller. The state
                // still becomes InitializationFailed, and that value is returned.
                Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while initializng updater"));
                CurrentState = UpdateState.InitializationFailed;
            }

            return CurrentState;
        }

        /// <inheritdoc />
        public void CheckForUpdate()
        {
            lock (mLock)
            {
                // A check is already in flight, so timer ticks and manual requests that overlap it
                // are dropped rather than queued.
                if (mIsRunning)
                {
                    return;
                }

                mIsRunning = true;

                // Reused if one still exists, so every waiter of the current check shares one
                // task.
                if (mTaskCompeletionSource == null)
                {
                    mTaskCompeletionSource = new TaskCompletionSource<bool>();
                }
            }

            // Called outside the lock because the updater may raise its events, and so re-enter
            // OnUpdateCheckFinished, on this thread.
            try
            {
                mUpdater.ForceCheckForUpdate(true);
            }
            catch
            {
                OnUpdateCheckFinished();
                throw;
            }
        }

        /// <inheritdoc />
        public void Wait()
        {
            // Only a check that is still running is waited on. When none is running this returns
            // at once.
            TaskCompletionSource<bool> taskCompletionSource = null;
            lock (mLock)
            {
                if (mIsRunning)
                {
                    taskCompletionSource = mTaskCompeletionSource;
                }
            }

            // Bounded to 5 seconds. It returns whether or not the check has finished, and the
            // result is not reported.
            taskCompletionSource?.Task.Wait(TimeSpan.FromSeconds(5));
        }

        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Starts the timer that will periodically check for updates.
        /// </summary>
        private void StartUpdatesCheckTimer()
        {
            try
            {
                var timerInterval = TimeSpan.FromHours(UpdatesCheckIntervalInHours);
                // The first check comes one interval after start, not at once, and repeats every
                // 12 hours. The timer is kept in a field so it stays referenced and keeps firing.
                mTimer = new Timer(OnUpdateCheckTimerElapsedEventHandler, state: null, dueTime: timerInterval, period: timerInterval);
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the app keeps running with no scheduled
                // checks.
                sybelio.Diagnostics.Log.Error(ex, "Error while starting updates check timer");
            }
        }

        /// <summary>
        /// Notifies the updater that the application has loaded and logs the updater state.
        /// </summary>
        private void LoadUpdaterMetainfo()
        {
            mUpdater.AppLoaded();

            mLog.Info("UpdateManager has successfully loaded metainfo, current version is: {0}, last check was on: {1}, update step is on: {2}", mUpdater.Version, mUpdater.LastCheckDate, mUpdater.UpdateStepOn);
            // Set only after AppLoaded and the log call both succeed.
            mIsInitialized = true;
        }

        /// <summary>
        /// Logs a given message.
        /// </summary>
        /// <param name="what">The message.</param>
        private void LogDebug(string what)
        {
            mLog.Info(what);
        }

        /// <summary>
        /// Pushes a notification offering to restart the application to install the update.
        /// </summary>
        private void PushUpdateAvailableNotification()
        {
            // Restart is requested by message, so this class never closes the app itself.
            var restartAction = new NotificationAction("Restart", new System.Action(() => mMessageMediator.SendMessage<string>("RestartApplicationMessage")));

            var notification = new Notification("Update is available", restartAction, onClosedByUser: null);

            mNotificationsQueue.PushNotification(notification);
        }

        /// <summary>
        /// Pushes a popup notification offering to restart the application to install the update.
        /// </summary>
        private void PushUpdateAvailablePopupNotification()
        {
            // The popup hides itself after PopupNotificationDelayInSeconds, 10 seconds. The queued
            // notification above offers the same restart and has no dismiss action.
            var popupNotification = new PopupNotification(
                message: "Update is available",
                duration: TimeSpan.FromSeconds(PopupNotificationDelayInSeconds),
                buttons: new Services.IButtonInfo[]
                {
                    new Services.ButtonInfo("Restart", new System.Action(() => mMessageMediator.SendMessage<string>("RestartApplicationMessage")))
                });

            mPopupNotificationsQueue.PushNotification(popupNotification);
        }

        /// <summary>
        /// Raises the <see cref="ReadyToBeInstalled"/> event on the dispatcher.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        private void RaiseReadyToBeInstalledEvents(EventArgs e)
        {
            // The delegate is copied first so a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var raiser = ReadyToBeInstalled;
            if (raiser == null)
            {
                return;
            }

            // Subscribers are called later on the dispatcher, not on the updater's thread.
            mDispatcher.BeginInvoke(() => raiser(this, e));
        }

        private void OnUpdateCheckFinished()
        {
            TaskCompletionSource<bool> taskCompletionSource;
            lock (mLock)
            {
                // The updater can report several outcomes for one check, and an outcome can arrive
                // with no check started here. The flag makes only the first call after
                // CheckForUpdate complete the task.
                if (!mIsRunning)
                {
                    return;
                }

                mIsRunning = false;

                // Never null here: CheckForUpdate creates the source in the same locked step that
                // sets mIsRunning.
                taskCompletionSource = mTaskCompeletionSource;
                mTaskCompeletionSource = null;

                // Completing inside the lock, after clearing the field, means a later
                // CheckForUpdate always gets a fresh source, and any Wait call already holding the
                // old one is released.
                taskCompletionSource.SetResult(result: true);
            }
        }


        #endregion // Private methods

        #region Event Handlers

        /// <summary>
        /// Raised when the timer that checks for updates elapses.
        /// </summary>
        /// <param name="state">Always null.</param>
        private void OnUpdateCheckTimerElapsedEventHandler(object state)
        {
            try
            {
                // Runs on a thread-pool thread. Exceptions are caught because one escaping a timer
                // callback would end the process.
                CheckForUpdate();
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while starting updates checks");
            }
        }

        /// <summary>
        /// Fires before every check - keeping it just for debug purposes.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnUpdaterBeforeChecking(object sender, BeforeArgs e)
        {
            LogDebug("BeforeChecking event, UpdateStepOn - " + mUpdater.UpdateStepOn);
        }

        /// <summary>
        /// Fires before every download - keeping it just for debug purposes.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnUpdaterBeforeDownloading(object sender, BeforeArgs e)
        {
            LogDebug("BeforeDownloading event, UpdateStepOn - " + mUpdater.UpdateStepOn);
        }

        /// <summary>
        /// Called before every extracting - keeping it just for debug purposes.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnUpdaterBeforeExtracting(object sender, BeforeArgs e)
        {
            LogDebug("BeforeExtracting event, UpdateStepOn - " + mUpdater.UpdateStepOn);
        }

        /// <summary>
        /// Fires when there is update available and it's ready to be downloaded.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnUpdaterUpdateAvailable(object sender, EventArgs e)
        {
            mLog.Info("UpdateAvailable event, UpdateStepOn - " + mUpdater.UpdateStepOn);

            // The check is marked finished before subscribers hear of it, so a handler may start
            // another check at once.
            OnUpdateCheckFinished();

            var raiser = UpdateAvailable;
            if (raiser == null)
            {
                return;
            }

            mDispatcher.BeginInvoke(() => raiser(this, e));
        }

        /// <summary>
        /// Fires when application is up to date
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments containing informations about application version.</param>
        private void OnUpdaterUpToDate(object sender, SuccessArgs e)
        {
            LogDebug("UpToDate event, UpdateStepOn - " + mUpdater.UpdateStepOn);
            mLog.Info("UpToDate, version: " + e.Version);

            // State is set before the task is completed, so a caller released from Wait sees the
            // new state.
            CurrentState = UpdateState.UpToDate;
            OnUpdateCheckFinished();

            var raiser = UpToDate;
            if (raiser == null)
            {
                return;
            }

            mDispatcher.BeginInvoke(() => raiser(this, EventArgs.Empty));
        }

        /// <summary>
        /// Fires when update is ready to install.
        /// Raises <see cref="ReadyToBeInstalled"/> and pushes the update notifications.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnUpdaterReadyToBeInstalled(object sender, EventArgs e)
        {
            LogDebug("ReadyToBeInstalled event, UpdateStepOn - " + mUpdater.UpdateStepOn);

            // Set before completion, as in the other handlers, so Wait callers see
            // ReadyForInstall.
            CurrentState = UpdateState.Ready;

            OnUpdateCheckFinished();

            RaiseReadyToBeInstalledEvents(e);

            // The state change and the event above are kept even when a notification cannot be
            // pushed.
            try
            {
                PushUpdateAvailableNotification();
                PushUpdateAvailablePopupNotification();
            }
            catch (Exception ex)
            {
                mLog.Error(ex, "Error while trying to push update is available notification");
            }
        }

        /// <summary>
        /// Fires when the app has updated successfuly.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnUpdaterUpdateSuccessful(object sender, SuccessArgs e)
        {
            LogDebug("UpdateSuccessful event, UpdateStepOn - " + mUpdater.UpdateStepOn);
            mLog.Info("UpdateSuccessful, version: " + e.Version);

            OnUpdateCheckFinished();

            var raiser = UpdateSuccessful;
            if (raiser == null)
            {
                return;
            }

            mDispatcher.BeginInvoke(() => raiser(this, EventArgs.Empty));
        }

        /// <summary>
        /// Fires when checking for updates failed.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments containing informations about failure cause.</param>
        private void OnUpdaterCheckingFailed(object sender, FailArgs e)
        {
            mLog.Error("CheckingFailed, error: " + e.ErrorMessage);

            // Each failure handler records its state, then ends the check, then raises its event
            // on the dispatcher.
            CurrentState = UpdateState.CheckingFailed;
            OnUpdateCheckFinished();

            var raiser = CheckingFailed;
            if (raiser == null)
            {
                return;
            }

            mDispatcher.BeginInvoke(() => raiser(this, EventArgs.Empty));
        }

        /// <summary>
        /// Fires when downloading an update failed.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments containing informations about failure cause.</param>
        private void OnUpdaterDownloadingFailed(object sender, FailArgs e)
        {
            mLog.Error("DownloadingFailed, error: " + e.ErrorMessage);

            CurrentState = UpdateState.DownloadingFailed;
            OnUpdateCheckFinished();

            var raiser = DownloadingFailed;
            if (raiser == null)
            {
                return;
            }

            mDispatcher.BeginInvoke(() => raiser(this, EventArgs.Empty));
        }

        /// <summary>
        /// Fires when extracting an update failed.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments containing informations about failure cause.</param>
        private void OnUpdaterExtractingFailed(object sender, FailArgs e)
        {
            mLog.Error("ExtractingFailed, error: " + e.ErrorMessage);

            CurrentState = UpdateState.DownloadingFailed;
            OnUpdateCheckFinished();

            var raiser = ExtractingFailed;
            if (raiser == null)
            {
                return;
            }

            mDispatcher.BeginInvoke(() => raiser(this, EventArgs.Empty));
        }

        /// <summary>
        /// Fires when the update failed for any other reason.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments containing informations about failure cause.</param>
        private void OnUpdaterUpdateFailed(object sender, FailArgs e)
        {
            mLog.Error("UpdateFailed, error: " + e.ErrorMessage);
            // CurrentState is left as it was here.
            OnUpdateCheckFinished();

            var raiser = UpdateFailed;
            if (raiser == null)
            {
                return;
            }

            mDispatcher.BeginInvoke(() => raiser(this, EventArgs.Empty));
        }

        /// <summary>
        /// Fires when the updater requests the application to close.
        /// </summary>
        /// <param name="sender">Object origin of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void OnUpdaterCloseAppNow(object sender, EventArgs e)
        {
            LogDebug("CloseAppNow");
            // The running check is ended before the app is asked to close.
            OnUpdateCheckFinished();

            var raiser = CloseAppNow;
            if (raiser == null)
            {
                return;
            }

            mDispatcher.BeginInvoke(() => raiser(this, e));
        }

        #endregion // Event Handlers
    }
}
