/*
 * Runs one dedicated instance of an external application through a DedicatedInstanceProxy and
 * sends integration messages to it, starting the instance when it is needed. Start works out
 * availability from the locator and registers a background process reporter, whose start and stop
 * callbacks let the user start or stop the instance. SendMessageAsync runs one send at a time:
 * when no proxy exists it first tries the saved executable, then an interactive locate-and-start
 * action, and then forwards the message to the proxy. The start and stop paths share
 * mStartStopAppLock and mIsStartingApp, and they keep Status, the reporter's state and the
 * subscribed proxy in step. Proxy status events trigger automatic stops, ShutDown saves the
 * executable path for the next start, and ReleaseResources cancels pending work.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    internal class IntegrationMessageSenderBase : ApplicationComponentBase, IIntegrationMessageSender
    {
        /// <summary>
        /// Passed to StopCurrentInstanceAsync to pick the popup shown after a stop; ProxyStopped
        /// shows none.
        /// </summary>
        private enum StopInstanceReason
        {
            ProxyStopped = 0,
            ProxyErrored = 1,
            StoppedByUser = 2
        }

        /// <summary>
        /// Activity limit handed to the background process reporter.
        /// </summary>
        private const int MaxActivitiesCount = 50;
        /// <summary>
        /// Used by the short SendMessageAsync overload, which waits up to 20 minutes for a
        /// response.
        /// </summary>
        private const int DefaultResposeTimeoutInMinutes = 20;

        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        /// <summary>
        /// Assigned in Start rather than in the constructor, so Start must run before any proxy or
        /// start action is created.
        /// </summary>
        private IRequestResponseLogger mRequestResponseLogger;
        private readonly IPopupNotificationsQueue mPopupNotificationQueue;
        private readonly IDedicatedInstanceStarter mDedicatedInstanceStarter;
        private readonly IDedicatedInstanceLocator mDedicatedInstanceLocator;
        private readonly IDedicatedInstanceSettingsProvider mSettingsProvider;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        /// <summary>
        /// Serializes starting and stopping the instance; the automatic start, the manual start,
        /// the reporter start callback and StopCurrentInstanceAsync all hold it.
        /// </summary>
        private readonly AsyncLock mStartStopAppLock;
        /// <summary>
        /// Lets only one SendMessageAsync run at a time, so concurrent sends cannot each try to
        /// start an instance.
        /// </summary>
        private readonly AsyncLock mSendMessageAsyncLock;
        protected readonly BackgroundProcessReporter mBackgroundProcessReporter;
        /// <summary>
        /// Cancelled in ReleaseResources; the token is cached in the next field because reading
        /// Token from a disposed source throws ObjectDisposedException.
        /// </summary>
        private readonly CancellationTokenSource mCancellationTokenSource;
        private readonly CancellationToken mCancellationToken;
        private readonly DedicatedInstanceInfo mDedicatedInstanceInfo;
        private readonly DedicatedInstanceKeepAliveSettings mKeepAliveSettings;
        private readonly AutoStopSettings mAutoStopSettings;
        /// <summary>
        /// Makes the Automatic-mode "not available" popup appear once;
        /// StopCurrentInstanceNonLocking resets it so it can appear again after the next stop.
        /// </summary>
        private bool mHasShownServiceUnavaialbleMessage;
        /// <summary>
        /// Volatile because the reporter start callback reads it without taking the lock, to ignore
        /// user start requests while another start is still running.
        /// </summary>
        private volatile bool mIsStartingApp;
        /// <summary>
        /// Null whenever no instance is active; set only through SetCurrentProxy and cleared
        /// through DisposeCurrentProxy, which also add and remove the event subscriptions.
        /// </summary>
        private DedicatedInstanceProxy mProxy;
        private MessageSenderStatus mStatus;
        private event EventHandler StatusChangedEvent;

        /// <summary>
        /// Explicit accessors that forward to the private event, which RaiseStatusChanged invokes.
        /// </summary>
        public event EventHandler StatusChanged
        {
            add => StatusChangedEvent += value;
            remove => StatusChangedEvent -= value;
        }

        public string Description => mBackgroundProcessReporter.Description;

        public MessageSenderStatus Status
        {
            get { return mStatus; }

            // Raises StatusChanged only when the value really changes, so assigning the same value
            // again is silent.
            protected set
            {
                if (mStatus == value)
                {
                    return;
                }

                mStatus = value;
                RaiseStatusChanged();
            }
        }

        /// <summary>
        /// autoStopSettings may be null and is passed as is to every proxy and start action; when
        /// the description is null or empty, the reporter gets a generated text instead.
        /// </summary>
        public IntegrationMessageSenderBase(
            IFileSystem fileSystem,
            IMessageDialog messageDialog,
            IMultiButtonDialog multiButtonDialog,
            IFileBrowserDialog fileBrowserDialog,
            IPopupNotificationsQueue popupNotificationQueue,
            IDedicatedInstanceStarter dedicatedInstanceStarter,
            IDedicatedInstanceLocator dedicatedInstanceLocator,
            IDedicatedInstanceSettingsProvider settingsProvider,
            IBackgroundProcessesManager backgroundProcessesManager,
            DedicatedInstanceInfo dedicatedInstanceInfo,
            DedicatedInstanceKeepAliveSettings keepAliveSettings,
            AutoStopSettings autoStopSettings = null,
            string backgroundProcessDescription = null)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mMultiButtonDialog = multiButtonDialog;
            mFileBrowserDialog = fileBrowserDialog;
            mPopupNotificationQueue = popupNotificationQueue;
            mDedicatedInstanceStarter = dedicatedInstanceStarter;
            mDedicatedInstanceLocator = dedicatedInstanceLocator;
            mSettingsProvider = settingsProvider;
            mBackgroundProcessesManager = backgroundProcessesManager;
            mKeepAliveSettings = keepAliveSettings;
            mAutoStopSettings = autoStopSettings;

            mDedicatedInstanceInfo = dedicatedInstanceInfo;

            // Manual startup type, so the instance starts only through the callbacks or a send;
            // the callbacks route the user's start and stop actions back into this class.
            mBackgroundProcessReporter =
                new BackgroundProcessReporter(
                    DialogCaptions.DedicatedInstnceActionCaption(mDedicatedInstanceInfo.ApplicationName),
                    StringUtil.IsNotNullOrEmpty(backgroundProcessDescription)
                        ? backgroundProcessDescription
                        : UserNotificationMessages.RunsDedicatedAppInstance(mDedicatedInstanceInfo.ApplicationName),
                    BackgroundProcessStartupType.Manual,
                    false,
                    false,
                    false,
                    MaxActivitiesCount,
                    BackgroundProcessReporterStartMethodCallbackAsync,
                    BackgroundProcessReporterStopMethodCallbackAsync);

            // Separate locks, so a stop can take mStartStopAppLock while a send holds
            // mSendMessageAsyncLock and waits on the proxy.
            mStartStopAppLock = new AsyncLock();
            mSendMessageAsyncLock = new AsyncLock();

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellationToken = mCancellationTokenSource.Token;
        }

        public override void Start()
        {
            // Available only when the locator reports at least one installation; otherwise sends
            // return ServiceUnavailable without trying to start anything.
            if (mDedicatedInstanceLocator.HasAvailableInstallations)
            {
                Status = MessageSenderStatus.Available;
            }
            else
            {
                Status = MessageSenderStatus.NotAvailable;
            }

            if (Status == MessageSenderStatus.Available)
            {
                mBackgroundProcessReporter.CanStart = true;
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.NotRunning;
            }
            else
            {
                // With no installations the reporter is marked NotSupported and CanStart is left
                // unchanged, but it is still registered below.
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.NotSupported;
            }

            mBackgroundProcessesManager.RegisterProcess(mBackgroundProcessReporter);

            // Created after registration; derived classes override CreateRequestResponseLogger to
            // log traffic.
            mRequestResponseLogger = CreateRequestResponseLogger();
        }

        public override void ShutDown()
        {
            // Saves the running proxy's executable path so that TryStartLastUsedAppAsync can reuse
            // it on the next automatic start; nothing is saved when no instance runs.
            if (mProxy != null)
            {
                try
                {
                    mSettingsProvider.ExeFilePath = mProxy.ExeFilePath;
                }
                catch (Exception ex)
                {
                    // Logged and swallowed so that a failure to save does not interrupt shutdown.
                    Log.Error(ex, "Error while saving current configuration");
                }
            }
        }

        public override void ReleaseResources()
        {
            // Cancelling before disposing ends any waits on linked tokens made from
            // mCancellationToken, then the proxy is unsubscribed and disposed.
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();
            DisposeCurrentProxy();
        }

        public Task<SendIntegrationMessageResult<TResponse>> SendMessageAsync<TResponse>(
            IntegrationMessage message,
            ServiceMode serviceMode,
            CancellationToken cancellation)
        {
            // Delegates to the full overload with a 20-minute response window and retriesCount 1.
            return SendMessageAsync<TResponse>(message, serviceMode, ResponseWaitingOptions.ForMinutes(DefaultResposeTimeoutInMinutes), retriesCount: 1, cancellation);
        }

        public async Task<SendIntegrationMessageResult<TResponse>> SendMessageAsync<TResponse>(
            IntegrationMessage message,
            ServiceMode serviceMode,
            ResponseWaitingOptions responseWaitingOptions,
            int retriesCount,
            CancellationToken cancellation)
        {
            // The send is aborted when either the caller cancels or the component is released.
            using (var link = CancellationTokenSource.CreateLinkedTokenSource(mCancellationToken, cancellation))
            {
                var linkedToken = link.Token;

                // Waiting for the send lock is itself cancellable through the linked token.
                using (await mSendMessageAsyncLock.AcquireLockAsync(linkedToken).ConfigureAwait(false))
                {
                    // After a user stop or a cancelled start, sends fail at once until a start
                    // through the reporter or StartNewInstance succeeds and sets Available again.
                    if (Status == MessageSenderStatus.Stopped || Status == MessageSenderStatus.NotAvailable)
                    {
                        HandleDisabledStatusWhenSendMessageCalled(serviceMode);
                        return CreateServiceUnavaiableResult<TResponse>();
                    }

                    // Only the Available state with no proxy triggers an automatic start; false
                    // means no instance is running after both attempts.
                    if (Status == MessageSenderStatus.Available && mProxy == null)
                    {
                        var startResult =
                            await TryStartLastUsedOrNewAppInstanceAsync(serviceMode, linkedToken).ConfigureAwait(false);
                        if (!startResult)
                        {
                            return CreateServiceUnavaiableResult<TResponse>();
                        }
                    }

                    // Copied to a local because proxy status handlers can clear mProxy at any
                    // moment; an errored proxy counts as unavailable.
                    var proxy = mProxy;
                    if (proxy == null || proxy.Status == ProxyStatus.Errored)
                    {
                        HandleStartProxyErroredWhenSendMessageCalled(serviceMode);
                        return CreateServiceUnavaiableResult<TResponse>();
                    }

                    // retriesCount is wrapped in RetryOptions; for example the short overload
                    // passes 1.
                    return await SendMessageWithProxyAsync<TResponse>(message, responseWaitingOptions, new RetryOptions(retriesCount), linkedToken).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// When an instance is running, shows a popup whose Stop button stops it and clears the
        /// saved path; otherwise starts a manual instance without awaiting it, so errors are not
        /// returned here.
        /// </summary>
        public void StartNewInstance(IDedicatedInstanceStarterAdditionalData additionalStartedData)
        {
            if (mProxy != null)
            {
                mPopupNotificationQueue.PushNotificationWithButton(PopupNotificationMessages.Integrations.DedicatedInstanceIsRunning(mDedicatedInstanceInfo.ApplicationName, mDedicatedInstanceInfo.InstanceName), "Stop", true, () => StopCurrentInstaceAndResetExeFilePathAsync());
            }
            else
            {
                _ = StartNewAppProxyAsync(additionalStartedData);
            }
        }

        /// <summary>
        /// Default logs nothing; called once from Start.
        /// </summary>
        protected virtual IRequestResponseLogger CreateRequestResponseLogger()
        {
            return NoLoggingRequestResponseLogger.Instance;
        }

        private void DisposeCurrentProxy()
        {
            if (mProxy != null)
            {
                // Handlers are removed before Dispose, so events the proxy raises while disposing
                // do not reach this class.
                mProxy.StatusChanged -= OnProxyStatusChangedEventHandler;
                mProxy.StaringNewSession -= OnProxyStaringNewSessionEventHandler;
                mProxy.Dispose();
                mProxy = null;
            }
        }

        /// <summary>
        /// Reads mProxy again because a status handler may have cleared it since SendMessageAsync
        /// checked it.
        /// </summary>
        private async Task<SendIntegrationMessageResult<TResponse>> SendMessageWithProxyAsync<TResponse>(
            IntegrationMessage message,
            ResponseWaitingOptions responseWaitingOptions,
            RetryOptions retryOptions,
            CancellationToken cancellation)
        {
            try
            {
                var proxy = mProxy;
                if (proxy == null)
                {
                    return CreateServiceUnavaiableResult<TResponse>();
                }

                var result = await proxy.SendRequestResponseMessageAsync<TResponse>(message, responseWaitingOptions, retryOptions, cancellation)
                    .ConfigureAwait(false);
                return result;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while sending message");
                mBackgroundProcessReporter.AddError("Error while sending message {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Sets mIsStartingApp before waiting for the lock, so the reporter start callback already
        /// ignores requests while this call waits; the finally block clears it again even on
        /// cancellation.
        /// </summary>
        private async Task<bool> TryStartLastUsedOrNewAppInstanceAsync(ServiceMode serviceMode, CancellationToken cancellation)
        {
            try
            {
                mIsStartingApp = true;
                using (await mStartStopAppLock.AcquireLockAsync(cancellation).ConfigureAwait(false))
                {
                    // The proxy is checked again after the lock is taken, because another start
                    // may have finished while this call waited.
                    if (mProxy == null)
                    {
                        await TryStartLastUsedAppAsync(cancellation).ConfigureAwait(false);
                    }

                    // Runs the interactive start with the caller's service mode only if the saved
                    // executable did not produce a usable proxy.
                    if (mProxy == null)
                    {
                        await StartAppProxyCoreAsync(serviceMode).ConfigureAwait(false);
                    }

                    return mProxy != null;
                }
            }
            finally
            {
                mIsStartingApp = false;
            }
        }

        /// <summary>
        /// Runs on the thread pool; the token only stops the work if it is cancelled before the
        /// delegate starts, and any exception is logged and swallowed so the caller moves on to the
        /// interactive start.
        /// </summary>
        private Task TryStartLastUsedAppAsync(CancellationToken cancellation)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var savedExeFilePath = mSettingsProvider.ExeFilePath;
                    // Skipped when no path is saved or the file no longer exists, leaving mProxy
                    // null.
                    if (savedExeFilePath.IsNotNullOrEmpty() && mFileSystem.FileExists(savedExeFilePath))
                    {
                        // The proxy becomes current before StartAsync runs, so status changes
                        // during startup already reach OnProxyStatusChangedEventHandler.
                        SetCurrentProxy(new DedicatedInstanceProxy(mDedicatedInstanceStarter, mRequestResponseLogger, mBackgroundProcessReporter, savedExeFilePath, mDedicatedInstanceInfo, mKeepAliveSettings, mAutoStopSettings));

                        await mProxy.StartAsync(null).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while starting app instance from saved data");
                }
            }, cancellation);
        }

        /// <summary>
        /// Used by StartNewInstance; always Manual mode, passes the extra start data, and waits for
        /// the lock without cancellation.
        /// </summary>
        private async Task StartNewAppProxyAsync(IDedicatedInstanceStarterAdditionalData additionalStartedData)
        {
            try
            {
                mIsStartingApp = true;
                using (await mStartStopAppLock.AcquireLockAsync().ConfigureAwait(false))
                {
                    await StartAppProxyCoreAsync(ServiceMode.Manual, additionalStartedData).ConfigureAwait(false);
                }
            }
            finally
            {
                mIsStartingApp = false;
            }
        }

        /// <summary>
        /// Callers hold mStartStopAppLock. The reporter's old status and message are kept so a
        /// cancelled start can restore them while an instance is still running.
        /// </summary>
        private async Task StartAppProxyCoreAsync(ServiceMode serviceMode, IDedicatedInstanceStarterAdditionalData additionalStartedData = null)
        {
            var oldStatus = mBackgroundProcessReporter.Status;
            var oldMessage = mBackgroundProcessReporter.Message;

            mBackgroundProcessReporter.Status = BackgroundProcessStatus.Starting;
            mBackgroundProcessReporter.Message = "Starting...";
            // The action is told whether an instance is already running, and its user choice
            // decides which of the three branches below runs.
            var action = new LocateAndStartAppProxyAction(
                mFileSystem,
                mMessageDialog,
                mFileBrowserDialog,
                mMultiButtonDialog,
                mRequestResponseLogger,
                mPopupNotificationQueue,
                mDedicatedInstanceStarter,
                mDedicatedInstanceLocator,
                mBackgroundProcessReporter,
                new LocateAndStartAppProxyActionParams(mProxy != null, mDedicatedInstanceInfo, mAutoStopSettings, mKeepAliveSettings, serviceMode, additionalStartedData));
            var startUserResult = await action.ExecuteAsync().ConfigureAwait(false);

            switch (startUserResult.UserChoice)
            {
                case LocateAndStartAppProxyUserChoise.Cancelled:
                    HandleStartProxyCancelled(oldStatus, oldMessage);
                    break;

                case LocateAndStartAppProxyUserChoise.StopCurrentInstance:
                    StopCurrentInstanceNonLocking(MessageSenderStatus.Stopped, BackgroundProcessStatus.Stopped);
                    break;

                case LocateAndStartAppProxyUserChoise.StartNewInstance:
                    ProcessStartProxyResult(startUserResult);
                    break;
            }
        }

        /// <summary>
        /// Subscribes to the proxy and sets Available, then mirrors the proxy state on the
        /// reporter.
        /// </summary>
        private void SetCurrentProxy(DedicatedInstanceProxy proxy)
        {
            mProxy = proxy;
            mProxy.StatusChanged += OnProxyStatusChangedEventHandler;
            mProxy.StaringNewSession += OnProxyStaringNewSessionEventHandler;

            Status = MessageSenderStatus.Available;

            // A proxy that is already Errored is disposed at once, leaving mProxy null;
            // TryStartLastUsedOrNewAppInstanceAsync then falls through to the interactive start.
            if (mProxy.Status == ProxyStatus.Errored)
            {
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
                mBackgroundProcessReporter.Message = string.Empty;
                mBackgroundProcessReporter.CanStart = true;
                mBackgroundProcessReporter.CanStop = false;
                DisposeCurrentProxy();
            }
            else
            {
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
                mBackgroundProcessReporter.Message = "Running...";
                mBackgroundProcessReporter.CanStart = false;
                mBackgroundProcessReporter.CanStop = true;
            }
        }

        /// <summary>
        /// HasFailed sets Errored whatever the start status is, and any exception message is added
        /// as a reporter error in every case.
        /// </summary>
        private void ProcessStartProxyResult(
            LocateAndStartAppProxyResult result)
        {
            if (result.HasFailed)
            {
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
            }

            switch (result.StartAppProcessStatus)
            {
                case StartAppProcessStatus.Success:
                    // The old proxy is unsubscribed and disposed first, so its events no longer
                    // reach this class before the new one is installed.
                    DisposeCurrentProxy();
                    SetCurrentProxy(result.Proxy);
                    break;

                case StartAppProcessStatus.UnexpectedError:
                    mBackgroundProcessReporter.Message = "Unexpected error occured";
                    break;

                case StartAppProcessStatus.ExecutableNotFound:
                    mBackgroundProcessReporter.Message =
                        PopupNotificationMessages.Integrations.AppExecutableNotFound(
                            mDedicatedInstanceInfo.ApplicationName);
                    break;

                case StartAppProcessStatus.InstallationsNotAvailable:
                    mBackgroundProcessReporter.Message =
                        PopupNotificationMessages.Integrations.AppNotInstalled(
                            mDedicatedInstanceInfo.ApplicationName);
                    break;
            }

            if (result.Exception != null)
            {
                mBackgroundProcessReporter.AddError(result.Exception.Message);
            }
        }

        /// <summary>
        /// With no instance running the sender becomes Stopped, and later sends fail until the next
        /// successful start; with an instance running the reporter goes back to its earlier state.
        /// </summary>
        private void HandleStartProxyCancelled(
            BackgroundProcessStatus oldStatus,
            string oldMessage)
        {
            if (mProxy == null)
            {
                Status = MessageSenderStatus.Stopped;
                mBackgroundProcessReporter.Status = BackgroundProcessStatus.NotRunning;
                mBackgroundProcessReporter.Message = string.Empty;
            }
            else
            {
                mBackgroundProcessReporter.Status = oldStatus;
                mBackgroundProcessReporter.Message = oldMessage;
            }
        }

        /// <summary>
        /// Callers must already hold mStartStopAppLock. Clears the reporter errors, lets the user
        /// start again and re-enables the one-time unavailable popup.
        /// </summary>
        private void StopCurrentInstanceNonLocking(
            MessageSenderStatus status,
            BackgroundProcessStatus backgroundProcessStatus = Extensibility.BackgroundProcessStatus.Stopped)
        {
            DisposeCurrentProxy();
            Status = status;
            mBackgroundProcessReporter.ClearErrors();
            mBackgroundProcessReporter.Status = backgroundProcessStatus;
            mBackgroundProcessReporter.Message = string.Empty;
            mBackgroundProcessReporter.CanStart = true;
            mBackgroundProcessReporter.CanStop = false;
            mHasShownServiceUnavaialbleMessage = false;
        }

        /// <summary>
        /// Does nothing when no proxy exists. Clearing the saved path afterwards stops the next
        /// automatic start from reusing this executable, and ShutDown saves nothing because mProxy
        /// is then null.
        /// </summary>
        private async Task StopCurrentInstaceAndResetExeFilePathAsync()
        {
            if (mProxy == null)
            {
                return;
            }

            await StopCurrentInstanceAsync().ConfigureAwait(false);
            mSettingsProvider.ExeFilePath = null;
        }

        /// <summary>
        /// The defaults describe a user stop, which ends in Stopped and shows the closed popup;
        /// ProxyStopped shows no popup.
        /// </summary>
        private async Task StopCurrentInstanceAsync(
            MessageSenderStatus status = MessageSenderStatus.Stopped,
            BackgroundProcessStatus backgroundProcessStatus = BackgroundProcessStatus.Stopped,
            StopInstanceReason stopReason = StopInstanceReason.StoppedByUser)
        {
            using (await mStartStopAppLock.AcquireLockAsync().ConfigureAwait(false))
            {
                StopCurrentInstanceNonLocking(status, backgroundProcessStatus);

                switch (stopReason)
                {
                    case StopInstanceReason.ProxyErrored:
                        mPopupNotificationQueue.PushNotification(
                            PopupNotificationMessages.Integrations.DedicatedInstanceStoppedBecauseOfError(
                                mDedicatedInstanceInfo.ApplicationName,
                                mDedicatedInstanceInfo.InstanceName));
                        break;
                    case StopInstanceReason.StoppedByUser:
                        mPopupNotificationQueue.PushNotification(
                            PopupNotificationMessages.Integrations.DedicatedInstanceClosed(
                                mDedicatedInstanceInfo.ApplicationName,
                                mDedicatedInstanceInfo.InstanceName),
                            PopupNotificationMessages.Integrations.GetToSetupDedicatedInstanceMessageText(
                                mDedicatedInstanceInfo.ApplicationName));
                        break;
                }

            }
        }

        /// <summary>
        /// Returns at once while another start runs or an instance exists; otherwise runs a manual
        /// interactive start under the lock.
        /// </summary>
        private async Task BackgroundProcessReporterStartMethodCallbackAsync()
        {
            if (mIsStartingApp)
            {
                return;
            }

            using (await mStartStopAppLock.AcquireLockAsync().ConfigureAwait(false))
            {
                if (mProxy != null)
                {
                    return;
                }

                await StartAppProxyCoreAsync(ServiceMode.Manual).ConfigureAwait(false);

            }
        }

        /// <summary>
        /// A user stop through the reporter behaves like the Stop button on the running-instance
        /// popup.
        /// </summary>
        private async Task BackgroundProcessReporterStopMethodCallbackAsync()
        {
            await StopCurrentInstaceAndResetExeFilePathAsync().ConfigureAwait(false);
        }

        private SendIntegrationMessageResult<TResponse> CreateServiceUnavaiableResult<TResponse>()
        {
            return SendIntegrationMessageResult<TResponse>.ServiceUnavailable(ErrorMessages.DedicatedInstanceUnavailable(mDedicatedInstanceInfo.ApplicationName));
        }

        /// <summary>
        /// Only Automatic-mode sends show the popup, and only once until the next stop resets the
        /// flag.
        /// </summary>
        private void HandleDisabledStatusWhenSendMessageCalled(ServiceMode serviceMode)
        {
            if (serviceMode == ServiceMode.Automatic && mHasShownServiceUnavaialbleMessage == false)
            {
                mHasShownServiceUnavaialbleMessage = true;
                mPopupNotificationQueue.PushNotification(PopupNotificationMessages.Integrations.ApplicationNotAvailable(mDedicatedInstanceInfo.ApplicationName), PopupNotificationMessages.Integrations.GetToSetupDedicatedInstanceMessageText(mDedicatedInstanceInfo.ApplicationName));
            }
        }

        /// <summary>
        /// Unlike the disabled case, this popup is shown on every failed Automatic-mode send.
        /// </summary>
        private void HandleStartProxyErroredWhenSendMessageCalled(ServiceMode serviceMode)
        {
            if (serviceMode == ServiceMode.Automatic)
            {
                mPopupNotificationQueue.PushNotification(PopupNotificationMessages.Integrations.ApplicationNotAvailable(mDedicatedInstanceInfo.ApplicationName), PopupNotificationMessages.Integrations.GetToSetupDedicatedInstanceMessageText(mDedicatedInstanceInfo.ApplicationName));
            }
        }

        private void RaiseStatusChanged()
        {
            StatusChangedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Running and Restarting only update the reporter text.
        /// </summary>
        private void OnProxyStatusChangedEventHandler(object sender, EventArgs e)
        {
            switch (mProxy.Status)
            {
                case ProxyStatus.Running:
                    mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
                    mBackgroundProcessReporter.Message = "Running...";
                    break;

                case ProxyStatus.Restarting:
                    mBackgroundProcessReporter.Message = "Restarting...";
                    break;

                case ProxyStatus.Errored:
                    mBackgroundProcessReporter.Message = string.Empty;
                    // Stops without awaiting, once the lock is free, but leaves Status Available
                    // so the next send tries to start the instance again.
                    _ = StopCurrentInstanceAsync(MessageSenderStatus.Available, BackgroundProcessStatus.Errored, StopInstanceReason.ProxyErrored);
                    break;

                case ProxyStatus.Stopped:
                    mBackgroundProcessReporter.Message = string.Empty;
                    _ = StopCurrentInstanceAsync(MessageSenderStatus.Available, BackgroundProcessStatus.Stopped, StopInstanceReason.ProxyStopped);
                    break;
            }
        }

        /// <summary>
        /// The popup's stop action stops the instance and clears the saved executable path.
        /// </summary>
        private void OnProxyStaringNewSessionEventHandler(object sender, EventArgs e)
        {
            mPopupNotificationQueue.PushNotification(
                PopupNotificationsFactory.StartingNewDedicatedInstance(
                    mDedicatedInstanceInfo,
                    () => StopCurrentInstaceAndResetExeFilePathAsync()));
        }
    }
}
