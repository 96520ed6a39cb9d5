/*
 * Runs one launched 3dsMax process and the TCP channel to it. StartAsync starts the process and
 * waits for a StartTcpCommunication message on the message bus. That message's handler sets the
 * started flag and builds the sender, after which a keep-alive timer starts. Requests and
 * keep-alives go through one priority lock, with keep-alives taking high priority. Repeated
 * keep-alive socket failures, or a process that has exited, lead to Dispose, which stops the timer
 * and kills the process. StartAsync must complete before requests are sent, because mSender is
 * only assigned by the start message.
 */
using Connecter.Extensibility;
using Connecter.Integration;
using Connecter.IPC;
using Connecter.Threading;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Log = sybelio.Diagnostics.Log;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class MaxSession : IDisposable
    {
        /// <summary>
        /// At a one-second interval this allows about 180 seconds of waiting: one initial delay,
        /// then 180 checks with 179 delays between them.
        /// </summary>
        private const int StartCommunicationsIterationsCount = 180;
        private const int StartCommunicationPollingIntervalInSeconds = 1;
        /// <summary>
        /// Counts consecutive socket failures; at the five-second keep-alive interval, three
        /// failures span roughly 15 seconds before the session is disposed.
        /// </summary>
        private const int MaxFailedKeepAliveCount = 3;
        private const int KeepAliveIntervalInSeconds = 5;
        /// <summary>
        /// Shared across sessions; the first session gets ID 1, and the ID is used only to prefix
        /// activity messages.
        /// </summary>
        private static int NextMaxSessionID = 1;
        /// <summary>
        /// A keep-alive is a zero-length send; only whether the socket accepts it matters.
        /// </summary>
        private static readonly byte[] EmptyPayload = new byte[0];

        public event EventHandler MaxProcessStopped;

        private readonly int mSessionID;
        private readonly MaxProcessStartInfo mMaxProcessStartInfo;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;

        private readonly PriorityAsyncLock mLock = new PriorityAsyncLock();
        private readonly MessageFormat mMessageFormat = MessageFormat.XML;

        private bool mIsDisposed;
        private System.Timers.Timer mKeepAliveTimer;
        private Process mMaxProcess;
        private TcpSender mSender;
        private readonly CancellationToken mWaitToStartCancellation;
        private readonly CancellationTokenSource mWaitToStartCancellationTokenSource;

        private string mCommunicationID;

        /// <summary>
        /// Written by the bus handler and read by the polling loop; volatile keeps the loop from
        /// reusing a stale value.
        /// </summary>
        private volatile bool mHasStarted;
        private int mFailedKeepAliveCount;

        public MaxSession(MaxProcessStartInfo maxProcessStartInfo,
            BackgroundProcessReporter backgroundProcessReporter)
        {
            mMaxProcessStartInfo = maxProcessStartInfo;
            mBackgroundProcessReporter = backgroundProcessReporter;
            mWaitToStartCancellationTokenSource = new CancellationTokenSource();
            mWaitToStartCancellation = mWaitToStartCancellationTokenSource.Token;
            mSessionID = NextMaxSessionID++;
        }

        public async Task StartAsync()
        {
            // Registered before the process is launched so an early start message is not missed,
            // and removed in the finally block whatever the outcome.
            MessageBus.RegistedMessageHandler<StartTcpCommunication>(OnIntegrationMessageReceivedEventHandler);
            try
            {
                try
                {
                    RegisterActivity("Starting new 3dsMax instance");

                    mMaxProcess = MaxProcessStarter.Start(mMaxProcessStartInfo);
                    mMaxProcess.Exited += OnMaxProcessExitedEventHandler;

                    RegisterActivity("Waiting for 3dsMax to start");
                    // Throws TimeoutException when no start message arrives, or
                    // OperationCanceledException when the process exits first; in both cases the
                    // keep-alive timer is never created.
                    await WaitStartCommunicationMessageAsync().ConfigureAwait(false);
                    RegisterActivity("3dsMax is running");

                    mKeepAliveTimer = new System.Timers.Timer(TimeSpan.FromSeconds(KeepAliveIntervalInSeconds).TotalMilliseconds);
                    mKeepAliveTimer.Elapsed += OnKeepAliveTimerElapsedEventHandler;
                    mKeepAliveTimer.Start();
                }
                catch (Exception)
                {
                    RegisterActivity("Error while starting new 3dsMax instance");
                    throw;
                }
            }
            finally
            {
                MessageBus.UnregistedMessageHandler<StartTcpCommunication>(OnIntegrationMessageReceivedEventHandler);
            }
        }

        public async Task<SendIntegrationMessageResult<TResponse>> SendRequestResponseMessageAsync<TResponse>(
            IntegrationMessage message, CancellationToken cancellation)
        {
            // Low priority, so a keep-alive waiting for the lock is served ahead of queued
            // requests.
            using (await mLock.AcquireLockAsync(AsyncLockPriority.Low, cancellation).ConfigureAwait(false))
            {
                try
                {
                    var sendAction = new SendTcpRequestResponseMessageAction<TResponse>(mSender, message,
                        mMessageFormat, cancellation);

                    return await sendAction.ExecuteAsync().ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    RegisterActivity($"Sending message '{message.Type}' failed");
                    throw;
                }
            }
        }

        public void Dispose()
        {
            // Later calls return at once; the same flag makes the timer handler and the keep-alive
            // catch blocks ignore errors after teardown.
            if (mIsDisposed)
            {
                return;
            }

            mIsDisposed = true;

            DestroySession();
        }

        private async Task SendKeepAliveMessageAsync()
        {
            using (await mLock.AcquireLockAsync(AsyncLockPriority.Hight).ConfigureAwait(false))
            {
                try
                {
                    await mSender.SendAsync(EmptyPayload, MaxTcpSettings.SendTimeout).ConfigureAwait(false);
                    // Any successful send resets the count, so only failures in a row lead to
                    // disposal.
                    mFailedKeepAliveCount = 0;
                }
                catch (SocketException)
                {
                    if (mIsDisposed)
                    {
                        return;
                    }

                    mFailedKeepAliveCount++;

                    RegisterActivity($"Failed to send KeepAlive to 3dsMax {mFailedKeepAliveCount} times");

                    // Disposes on the third consecutive failure or as soon as the process is gone;
                    // any failure after that returns early because mIsDisposed is already set.
                    if (mMaxProcess.HasExited
                        || mFailedKeepAliveCount == MaxFailedKeepAliveCount)
                    {
                        // Dispose runs while this method still holds the lock.
                        Dispose();
                    }
                }
                catch (Exception ex)
                {
                    if (mIsDisposed)
                    {
                        return;
                    }

                    RegisterActivity("Unexpected error occurred while sending KeepAlive message");
                    Log.Error(ex, "Error while sending KeepAlive package");
                }
            }
        }

        private async Task WaitStartCommunicationMessageAsync()
        {
            // The first check happens only after one polling interval.
            await Task.Delay(TimeSpan.FromSeconds(StartCommunicationPollingIntervalInSeconds)).ConfigureAwait(false);

            for (var i = 0; i < StartCommunicationsIterationsCount; i++)
            {
                // Cancelled by the Exited handler, which ends the wait early instead of polling to
                // the timeout.
                mWaitToStartCancellation.ThrowIfCancellationRequested();

                if (mHasStarted)
                {
                    break;
                }

                // Skips the delay after the final check so the timeout is thrown immediately.
                if (i != StartCommunicationsIterationsCount - 1)
                {
                    await Task.Delay(TimeSpan.FromSeconds(StartCommunicationPollingIntervalInSeconds))
                        .ConfigureAwait(false);
                }
            }

            if (!mHasStarted)
            {
                throw new TimeoutException("Waiting for response timeout");
            }
        }

        private void DestroySession()
        {
            RegisterActivity("Stopping 3dsMax instance");

            // Null when startup failed before the wait completed.
            if (mKeepAliveTimer != null)
            {
                // Unsubscribed before stopping, so an elapsed event raised after this point does
                // not start another keep-alive.
                mKeepAliveTimer.Elapsed -= OnKeepAliveTimerElapsedEventHandler;
                mKeepAliveTimer.Stop();
                mKeepAliveTimer.Dispose();
            }

            if (mMaxProcess != null)
            {
                // Kills the process only if it is still running; a failed kill is logged, and the
                // process object is still disposed.
                if (!mMaxProcess.HasExited)
                {
                    try
                    {
                        RegisterActivity("Trying to kill the 3dsMax process");

                        mMaxProcess.Kill();

                        RegisterActivity("3dsMax process killed successfully");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while trying to kill 3dsMax process");
                        RegisterActivity("Error while trying to kill 3dsMax process");
                    }
                }
                else
                {
                    RegisterActivity("3dsMax process has already exited");
                }

                try
                {
                    mMaxProcess.Dispose();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while disposing process");
                }
            }

            RegisterActivity("3dsMax instance stopped successfully");
        }

        private void RaiseMaxProcessStopped()
        {
            MaxProcessStopped?.Invoke(this, EventArgs.Empty);
        }

        private void RegisterActivity(string message)
        {
            // The session ID prefix keeps activity from several sessions distinguishable in one
            // report.
            mBackgroundProcessReporter.RegisterActivity($"Session ID {mSessionID} - {message}");
        }

        private void OnIntegrationMessageReceivedEventHandler(StartTcpCommunication message)
        {
            // Setting this flag is what ends the polling loop in
            // WaitStartCommunicationMessageAsync.
            mHasStarted = true;
            mCommunicationID = message.ID;
            mSender = new TcpSender(message.Address, message.Port);
        }

        private void OnKeepAliveTimerElapsedEventHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (mIsDisposed)
            {
                return;
            }

            // Ignore the returned task; we know we'll never await on it, so it'll never
            // throw an unhandled exception.
            SendKeepAliveMessageAsync();
        }

        private void OnMaxProcessExitedEventHandler(object sender, EventArgs e)
        {
            RegisterActivity("3dsMax process exited");

            // Stops a startup wait that is still running; once startup has finished, cancelling
            // has no effect.
            mWaitToStartCancellationTokenSource.Cancel();
            mMaxProcess.Exited -= OnMaxProcessExitedEventHandler;

            // Reports the exit to subscribers; this handler does not dispose the session itself.
            RaiseMaxProcessStopped();
        }
    }
}
