/*
 * Runs an external dedicated instance through one session at a time: it starts the session, sends
 * request/response messages to it, and replaces it when it fails. StartAsync must be called once
 * before any message is sent. Session starts, each send attempt and the timeout cleanup all
 * acquire mLock, and the same lock is handed to the auto-stop watcher. ProxySessionsState persists
 * across sessions and counts session starts and send failures; these counts decide when a new
 * session is started and when starting is refused. Each change of Status raises StatusChanged.
 */
using Connecter.Diagnostics;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Threading;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
    // ================================================================================

    internal class DedicatedInstanceProxy
        : IDisposable
    {
        /// <summary>
        /// Passed to every new DedicatedInstanceSession.
        /// </summary>
        private static readonly TimeSpan mTimeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// Used in two ways: as the start limit passed to HasFailedSessionsInInerval, and as the
        /// start count at which the sessions state is reset.
        /// </summary>
        private const int MaxSessionStartsCount = 3;
        /// <summary>
        /// Compared with == in SendRequestResponseMessageAsync, so the restart happens when the
        /// count reaches exactly two; a successful session start sets the count back to 0.
        /// </summary>
        private const int MaxFailuresCountBeforeSessionRestart = 2;
        /// <summary>
        /// Window used when checking for failed session starts, converted with
        /// TimeSpan.FromMinutes.
        /// </summary>
        private const double MaxIntervalForFailuresInMinutes = 5;

        private readonly IDedicatedInstanceStarter mInstanceStarter;
        private readonly IRequestResponseLogger mRequestResponseLogger;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;
        private readonly AutoStopSettings mAutoStopSettings;
        private readonly DedicatedInstanceKeepAliveSettings mKeepAliveSettings;
        /// <summary>
        /// Serializes session starts, send attempts and session release on this proxy.
        /// </summary>
        private readonly AsyncLock mLock = new AsyncLock();
        /// <summary>
        /// Cancelled in Dispose; its token is linked into every send, so disposing cancels sends
        /// still in progress.
        /// </summary>
        private readonly CancellationTokenSource mCancellationTokenSource;
        private readonly CancellationToken mCancellationToken;
        private bool mIsDisposed;
        /// <summary>
        /// Set by StartAsync before the first session starts, so a second StartAsync throws even if
        /// the first start failed.
        /// </summary>
        private volatile bool mHasStarted;
        private AutoStopSessionWatcher mAutoStopSessionWatcher;

        private readonly DedicatedInstanceInfo mDedicatedInstanceInfo;
        /// <summary>
        /// Outlives individual sessions, so failure and start counts carry over from one session to
        /// the next.
        /// </summary>
        private readonly ProxySessionsState mSessionsState;
        /// <summary>
        /// Null before the first start and after the session is released by a failed start,
        /// cancellation, auto-stop, a response timeout or Dispose.
        /// </summary>
        private DedicatedInstanceSession mSession;
        private ProxyStatus mStatus;

        // ----------------------------------------

        public event EventHandler StatusChanged;
        public event EventHandler StaringNewSession;

        public ProxyStatus Status
        {
            get { return mStatus; }
            set
            {
                // Setting the current value again raises no event.
                if (mStatus == value)
                    return;
                mStatus = value;
                RaiseStatusChanged();
            }
        }

        // ========================================

        public DedicatedInstanceProxy(
            IDedicatedInstanceStarter instanceStarter,
            IRequestResponseLogger requestResponseLogger,
            BackgroundProcessReporter backgroundProcessReporter,
            FilePath exeFilePath,
            DedicatedInstanceInfo dedicatedInstanceInfo,
            DedicatedInstanceKeepAliveSettings keepAliveSettings,
            AutoStopSettings autoStopSettings)
        {
            mInstanceStarter = instanceStarter;
            mRequestResponseLogger = requestResponseLogger;
            mBackgroundProcessReporter = backgroundProcessReporter;
            ExeFilePath = exeFilePath;
            mDedicatedInstanceInfo = dedicatedInstanceInfo;
            mKeepAliveSettings = keepAliveSettings;
            mAutoStopSettings = autoStopSettings;

            mCancellationTokenSource = new CancellationTokenSource();
            mCancellationToken = mCancellationTokenSource.Token;

            mSessionsState = new ProxySessionsState();
        }

        // ----------------------------------------

        public FilePath ExeFilePath
        {
            get;
            private set;
        }

        // ========================================

        public async Task<StartProxyResult> StartAsync(IDedicatedInstanceStarterAdditionalData additionalStartedData)
        {
            // Guards against a second start; the proxy cannot be started again after StartAsync
            // has run.
            if (mHasStarted)
                throw new InvalidOperationException("Proxy has already started");
            mHasStarted = true;
            // The initial start gets CancellationToken.None, so neither the caller nor Dispose can
            // cancel it.
            return await StartNewSessionAsync(ProxyStatus.Starting, additionalStartedData, CancellationToken.None).ConfigureAwait(false);
        }

        public async Task<SendIntegrationMessageResult<TResponse>> SendRequestResponseMessageAsync<TResponse>(
            IntegrationMessage message,
            ResponseWaitingOptions responseWaitingOptions,
            RetryOptions retryOptions,
            CancellationToken cancellation)
        {
            CancellationTokenSource tokenSource = null;
            try
            {
                // The linked token is cancelled when either the caller cancels or the proxy is
                // disposed.
                tokenSource = CancellationTokenSource.CreateLinkedTokenSource(mCancellationToken, cancellation);
                CancellationToken token = tokenSource.Token;

                // A new session is started first when none exists, for example after auto-stop or
                // a response timeout, or when two connection failures have been counted.
                if (mSession == null || (mSessionsState.SendMessageFailuresCount == MaxFailuresCountBeforeSessionRestart))
                {
                    var result = await StartNewSessionAsync(ProxyStatus.Restarting, additionalStartedData: null, cancellation: token).ConfigureAwait(false);
                    // A failed restart is reported as a generic error response with code 1 instead
                    // of an exception.
                    if (result.HasFailed)
                        return SendIntegrationMessageResult<TResponse>.Failed(new ErrorResponse(1, "Sorry... something went wrong"));
                }

                SendTcpRequestResponseResult<TResponse> sendResult = await SendMessageCoreAsync<TResponse>(message, responseWaitingOptions, retryOptions, token).ConfigureAwait(false);

                return SendIntegrationMessageResult.CreateFromOrThrow(sendResult);
            }
            finally
            {
                // The linked source is disposed on every exit path, including exceptions.
                if (tokenSource != null)
                    tokenSource.Dispose();
            }
        }

        private async Task<StartProxyResult> StartNewSessionAsync(ProxyStatus initialStatus, IDedicatedInstanceStarterAdditionalData additionalStartedData, CancellationToken cancellation)
        {
            StartProxyResult result = null;

            using (IDisposable @lock = await mLock.AcquireLockAsync(cancellation).ConfigureAwait(continueOnCapturedContext: false))
            {
                // If the sessions state reports too many failed starts within five minutes, no
                // session is started: the proxy becomes Errored and the caller gets a failed
                // result.
                if (mSessionsState.HasFailedSessionsInInerval(TimeSpan.FromMinutes(MaxIntervalForFailuresInMinutes), MaxSessionStartsCount))
                {
                    Status = ProxyStatus.Errored;
                    mBackgroundProcessReporter.AddError("Starting application failed {0} times", mSessionsState.StartNewSessionsCount);

                    return StartProxyResult.Failed(new InvalidOperationException("Starting application failed"));
                }

                // After three starts that passed the check above, the counters start over, so a
                // new window of attempts begins.
                if (mSessionsState.StartNewSessionsCount == MaxSessionStartsCount)
                {
                    mSessionsState.Reset();
                }

                Status = initialStatus;
                // The start is counted before it is attempted, so failed attempts count toward the
                // limit too.
                mSessionsState.RegisterNewSessionStarted();

                // Raised while the lock is held and before the old session is released.
                RaiseStartingNewSession();

                try
                {
                    // The old session is disposed before the new one is created, so at most one
                    // session exists at a time.
                    ReleaseCurrentSession();

                    mSession = new DedicatedInstanceSession(mInstanceStarter, mRequestResponseLogger, mBackgroundProcessReporter, mDedicatedInstanceInfo, ExeFilePath, mTimeout, mKeepAliveSettings);
                    // The session's StartAsync takes no token, so cancellation is checked just
                    // before and just after it.
                    cancellation.ThrowIfCancellationRequested();
                    var startSessionResult = await mSession.StartAsync(additionalStartedData).ConfigureAwait(false);
                    cancellation.ThrowIfCancellationRequested();

                    if (startSessionResult.IsSuccessful)
                    {
                        // Resetting here makes the restart threshold in
                        // SendRequestResponseMessageAsync count from zero again for the new
                        // session.
                        mSessionsState.SendMessageFailuresCount = 0;
                        // Subscribed only on success; ReleaseCurrentSession removes the handler
                        // again.
                        mSession.ProcessStopped += OnProcessStoppedEventHandler;

                        Status = ProxyStatus.Running;
                        StartAutoStopIfEnabled(mSession.SessionID);

                        result = StartProxyResult.Successful();
                    }
                    else
                    {
                        Status = ProxyStatus.Errored;
                        mBackgroundProcessReporter.AddError("Starting application failed. {0}", startSessionResult.Exception.Message);
                        result = StartProxyResult.Failed(startSessionResult.Exception);
                    }
                }
                catch (OperationCanceledException)
                {
                    // On cancellation the partly started session is released and the exception is
                    // rethrown, so the caller sees the cancellation.
                    Status = ProxyStatus.Stopped;
                    ReleaseCurrentSession();
                    throw;
                }
                catch (Exception exception)
                {
                    // Any other exception becomes a failed result instead of propagating.
                    Status = ProxyStatus.Errored;
                    ReleaseCurrentSession();

                    mBackgroundProcessReporter.AddError("Starting application failed. {0}", exception.Message);
                    result = StartProxyResult.Failed(exception);
                }
            }

            // Returned after the using block has released the lock.
            return result;
        }

        private async Task<SendTcpRequestResponseResult<TResponse>> SendMessageCoreAsync<TResponse>(
            IntegrationMessage message,
            ResponseWaitingOptions responseWaitingOptions,
            RetryOptions retryOptions,
            CancellationToken cancellation)
        {
            // Holds the result of the latest attempt; that result is the one classified after the
            // loop.
            SendTcpRequestResponseResult<TResponse> result = null;

            // A RetriesCount of 0 still sends once.
            for (int index = 0; index < Math.Max(1, retryOptions.RetriesCount); ++index)
            {
                bool hasSession = true;
                // The lock is held for one attempt only and released before StartNewSessionAsync
                // runs, because that method acquires the same lock.
                using (IDisposable @lock = await mLock.AcquireLockAsync(cancellation).ConfigureAwait(continueOnCapturedContext: false))
                {
                    try
                    {
                        // The auto-stop watcher is stopped during the send and rearmed in the
                        // finally block, so its timing restarts after every attempt.
                        StopAutoStopWatcher();

                        hasSession = mSession != null;
                        if (hasSession)
                        {
                            cancellation.ThrowIfCancellationRequested();
                            result = await mSession.SendRequestResponseMessageAsync<TResponse>(message, responseWaitingOptions, cancellation).ConfigureAwait(continueOnCapturedContext: false);

                            // Any status other than a connection failure or a response timeout
                            // ends the loop at once. This includes success and all other errors.
                            if (result.Status != SendTcpRequestResponseStatus.ConnectionFailed
                                && result.Status != SendTcpRequestResponseStatus.WaitingForResponseTimeout)
                            {
                                break;
                            }
                        }
                    }
                    finally
                    {
                        // The watcher is rearmed for whichever session is current, unless the
                        // proxy has been disposed.
                        if (!mIsDisposed && mSession != null)
                            StartAutoStopIfEnabled(mSession.SessionID);
                    }
                }

                // With no session, one is started and the same attempt is repeated. The decrement
                // undoes the loop's increment, so the missing session uses no retry: at index 0 it
                // becomes -1, then 0 again.
                if (!hasSession)
                {
                    var restartResult = await StartNewSessionAsync(ProxyStatus.Restarting, additionalStartedData: null, cancellation: cancellation).ConfigureAwait(false);
                    if (restartResult.HasFailed)
                    {
                        return SendTcpRequestResponseResult<TResponse>.WithErrorResponse(new ErrorResponse(1, "Sorry... something went wrong"));
                    }

                    --index;
                    continue;
                }

                // Retry handling runs only between attempts. With RetriesCount 3, indexes 0 and 1
                // may restart and delay, but index 2 does not. With RetriesCount 0 or 1 there is a
                // single attempt and no delay.
                if (index < retryOptions.RetriesCount - 1)
                {
                    // A retryable failure gets a fresh session before the next attempt.
                    if (result.Status == SendTcpRequestResponseStatus.ConnectionFailed || result.Status == SendTcpRequestResponseStatus.WaitingForResponseTimeout)
                    {
                        var startupResult = await StartNewSessionAsync(ProxyStatus.Restarting, additionalStartedData: null, cancellation: cancellation).ConfigureAwait(false);
                        if (startupResult.HasFailed)
                        {
                            return SendTcpRequestResponseResult<TResponse>.WithErrorResponse(new ErrorResponse(1, "Sorry... something went wrong"));
                        }
                    }

                    // The delay comes before every further attempt, including after a restart.
                    await Task.Delay(retryOptions.RetryInterval, cancellation).ConfigureAwait(continueOnCapturedContext: false);
                }
            }

            // Only the final result is classified. A connection failure adds to the count that
            // triggers a restart at two. A timeout releases the session right away, so the next
            // send starts a new one.
            if (result.Status == SendTcpRequestResponseStatus.ConnectionFailed)
            {
                ++mSessionsState.SendMessageFailuresCount;
            }
            else if (result.Status == SendTcpRequestResponseStatus.WaitingForResponseTimeout)
            {
                // Acquired with CancellationToken.None so the cleanup also runs when the caller's
                // token has been cancelled.
                using (IDisposable @lock = await mLock.AcquireLockAsync(CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false))
                {
                    ReleaseCurrentSession();
                    Status = ProxyStatus.Errored;
                }
            }

            return result;
        }

        /// <summary>
        /// Without auto-stop settings no watcher is created. Otherwise the watcher gets the session
        /// ID, the shared lock and StopSessionOnAutoStop as its callback.
        /// </summary>
        private void StartAutoStopIfEnabled(int sessionID)
        {
            if (mAutoStopSettings == null)
                return;
            mAutoStopSessionWatcher = new AutoStopSessionWatcher(sessionID, mLock, mAutoStopSettings, StopSessionOnAutoStop);
            mAutoStopSessionWatcher.Start();
        }

        private void StopAutoStopWatcher()
        {
            if (mAutoStopSessionWatcher != null)
            {
                mAutoStopSessionWatcher.Stop();
                mAutoStopSessionWatcher = null;
            }
        }

        private void StopSessionOnAutoStop(AutoStopSessionWatcher watcher)
        {
            // The ID check makes a watcher for a session that has already been replaced do
            // nothing.
            if (mSession != null && (mSession.SessionID == watcher.SessionID))
            {
                ReleaseCurrentSession();
                Status = ProxyStatus.Stopped;
            }
        }

        private void ReleaseCurrentSession()
        {
            // The watcher is stopped first so it cannot fire for a session that is being released.
            StopAutoStopWatcher();

            if (mSession != null)
            {
                // Unsubscribing before Dispose means a ProcessStopped raised while the session is
                // disposed does not reach OnProcessStoppedEventHandler and start a restart.
                mSession.ProcessStopped -= OnProcessStoppedEventHandler;
                mSession.Dispose();
                mSession = null;
            }
        }

        // ----------------------------------------

        private void RaiseStatusChanged() => StatusChanged?.Invoke(this, EventArgs.Empty);

        private void RaiseStartingNewSession() => StaringNewSession?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// When the session's process stops, a restart is started without awaiting it, so its
        /// result is not observed here.
        /// </summary>
        private void OnProcessStoppedEventHandler(object sender, EventArgs e)
        {
            if (mIsDisposed)
                return;
            // initiate a new session start
            StartNewSessionAsync(ProxyStatus.Restarting, additionalStartedData: null, cancellation: CancellationToken.None);
        }

        /// <summary>
        /// Releases the session, cancels the shared token so linked sends are cancelled, then marks
        /// the proxy disposed; later calls return immediately.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
                return;

            ReleaseCurrentSession();

            // The source is cancelled and disposed only if cancellation has not already been
            // requested.
            if (!mCancellationTokenSource.IsCancellationRequested)
            {
                mCancellationTokenSource.Cancel();
                mCancellationTokenSource.Dispose();
            }

            mIsDisposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
