/*
 * Keeps one MaxSession available to callers, forwards request-response messages to it, and
 * replaces it when its process stops. StartAsync may run only once and opens the first session.
 * When a session raises MaxProcessStopped, a new one is started with Restarting status. Every
 * start attempt is recorded in mSessionsState, and once that state reports too many failures in a
 * five-minute window, the proxy becomes Errored instead of starting again. Sending and session
 * start both take mLock, so a message is never sent while StartNewSessionAsync is swapping the
 * session.
 */
using Connecter.Extensibility;
using Connecter.Threading;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class MaxProxy : IDisposable
    {
        /// <summary>
        /// Only SocketException triggers a retry, and each failed attempt is followed by a
        /// one-second wait. Ten socket failures therefore mean ten waits and then a
        /// TimeoutException.
        /// </summary>
        private const int MaxReqResRetriesCount = 10;
        private const int RequestDelayInSeconds = 1;
        /// <summary>
        /// Passed with the five-minute window to HasFailedSessionsInInerval. When
        /// StartNewSessionsCount reaches this value, StartNewSessionAsync resets the count.
        /// </summary>
        private const int MaxSessionStartsCount = 3;
        private const double MaxIntervalForFailuresInMinutes = 5;
        private readonly AsyncLock mLock = new AsyncLock();
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;
        private bool mIsDisposed;
        private volatile bool mHasStarted;
        private MaxSession mMaxSession;
        private readonly MaxProxySessionsState mSessionsState;
        private MaxProxyStatus mStatus;

        public MaxProxyStatus Status
        {
            get { return mStatus; }
            set
            {
                // Skipping equal values means StatusChanged fires only on a real transition.
                if (mStatus == value) return;

                mStatus = value;
                RaiseStatusChanged();
            }
        }

        public MaxProcessStartInfo MaxProcessStartInfo { get; private set; }

        public MaxProxy(MaxProcessStartInfo maxProcessStartInfo, BackgroundProcessReporter backgroundProcessReporter)
        {
            MaxProcessStartInfo = maxProcessStartInfo;
            mBackgroundProcessReporter = backgroundProcessReporter;
            mSessionsState = new MaxProxySessionsState();
        }

        public async Task<StartMaxProxyResult> StartAsync()
        {
            if (mHasStarted) throw new InvalidOperationException("MaxProxy has already started");

            mHasStarted = true;
            var startResult = await StartNewSessionAsync(MaxProxyStatus.Starting).ConfigureAwait(false);
            return startResult;
        }

        public async Task<SendIntegrationMessageResult<TResponse>> SendRequestResponseMessageAsync<TResponse>(
            IntegrationMessage message, CancellationToken cancellation)
        {
            SocketException socketException = null;

            // Exceptions other than SocketException, including cancellation, leave the loop at
            // once. A cancellation during the delay ends it as well.
            for (var reqResRetryIndex = 0; reqResRetryIndex < MaxReqResRetriesCount; reqResRetryIndex++)
            {
                try
                {
                    // The lock is held for the whole send, so requests run one at a time and
                    // cannot overlap a session being replaced.
                    using (await mLock.AcquireLockAsync(cancellation).ConfigureAwait(false))
                    {
                        // Waiting for the lock may take long, so cancellation is checked again
                        // before sending.
                        cancellation.ThrowIfCancellationRequested();

                        var sendMessageResult =
                            await mMaxSession.SendRequestResponseMessageAsync<TResponse>(message, cancellation)
                                             .ConfigureAwait(false);

                        return sendMessageResult;
                    }
                }
                catch (SocketException se)
                {
                    // Only the last socket error is kept, and it becomes the inner exception of
                    // the timeout.
                    socketException = se;
                }

                await Task.Delay(TimeSpan.FromSeconds(RequestDelayInSeconds), cancellation).ConfigureAwait(false);
            }

            throw new TimeoutException("Cannot connect with 3dsMax", socketException);
        }

        public void Dispose()
        {
            // Repeated calls do nothing after the first.
            if (mIsDisposed) return;

            mIsDisposed = true;
            ReleaseCurrentSession();
        }

        private async Task<StartMaxProxyResult> StartNewSessionAsync(MaxProxyStatus initialStatus)
        {
            StartMaxProxyResult startResult;
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // If the session state reports failures within the window, no new session is
                // created and a Failed result is returned.
                if (mSessionsState.HasFailedSessionsInInerval(TimeSpan.FromMinutes(MaxIntervalForFailuresInMinutes),
                                                              MaxSessionStartsCount))
                {
                    Status = MaxProxyStatus.Errored;
                    mBackgroundProcessReporter.AddError("Starting 3dsMax failed {0} times",
                                                        mSessionsState.StartNewSessionsCount);

                    startResult = StartMaxProxyResult.Failed(new InvalidOperationException("Starting 3dsMax failed"));
                }
                else
                {
                    // if not reseted until interval it will not be checked at if(below), which will 
                    // cause to think that it failed because it exceeded the attempts number.
                    if (mSessionsState.StartNewSessionsCount == MaxSessionStartsCount)
                        mSessionsState.Reset();

                    Status = initialStatus;
                    // The start is registered before it is attempted, so starts that throw are
                    // counted too.
                    mSessionsState.RegisterNewSessionStarted();

                    try
                    {
                        // The old session's stop handler is detached before it is disposed, so
                        // disposing it cannot trigger another restart.
                        ReleaseCurrentSession();

                        mMaxSession = new MaxSession(MaxProcessStartInfo, mBackgroundProcessReporter);
                        await mMaxSession.StartAsync()
                                         .ConfigureAwait(false);

                        // The handler is attached only after StartAsync completes. A session whose
                        // start throws therefore never causes a restart through this handler.
                        mMaxSession.MaxProcessStopped += OnMaxProcessStoppedEventHandler;

                        Status = MaxProxyStatus.Running;
                        startResult = StartMaxProxyResult.Successful();
                    }
                    catch (Exception ex)
                    {
                        // The exception is turned into a Failed result rather than thrown, so
                        // callers of StartAsync learn of the failure from the return value.
                        Status = MaxProxyStatus.Errored;
                        mBackgroundProcessReporter.AddError("Starting 3dsMax failed. {0}", ex.Message);

                        startResult = StartMaxProxyResult.Failed(ex);
                    }
                }
            }
            return startResult;
        }

        private void ReleaseCurrentSession()
        {
            if (mMaxSession != null)
            {
                mMaxSession.MaxProcessStopped -= OnMaxProcessStoppedEventHandler;
                mMaxSession.Dispose();
                mMaxSession = null;
            }
        }

        public event EventHandler StatusChanged;

        private void RaiseStatusChanged()
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if a
            // handler is removed in between.
            var handler = StatusChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnMaxProcessStoppedEventHandler(object sender, EventArgs e)
        {
            // Once the proxy is disposed, a stopping process must not bring up a new session.
            if (mIsDisposed) return;

            // Starts a replacement with Restarting status, subject to the same failure-window
            // check as the first start.
            StartNewSessionAsync(MaxProxyStatus.Restarting);
        }
    }
}
