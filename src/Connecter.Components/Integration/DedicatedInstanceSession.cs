/*
 * Runs one external program instance per session and talks to it over TCP. StartAsync launches the
 * process through the instance starter. It then waits for a StartTcpCommunicationReceivedMessage
 * from the bus, whose handler records the endpoint in mSender and sets mHasStarted; the wait loop
 * polls that flag once a second. Requests and InSyncWithMessages keep-alives share a
 * PriorityAsyncLock, with requests queued at higher priority. When the process exits, the start
 * wait is cancelled, the in-flight action is stopped and ProcessStopped is raised. Dispose stops
 * the action and the keep-alive timer and then kills the process.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.IPC;
using Connecter.Threading;
using Newtonsoft.Json;
using sybelio.Diagnostics;
using Timer = System.Timers.Timer;

namespace Connecter.Components.Integration
{
    internal class DedicatedInstanceSession : IDisposable
    {
        /// <summary>
        /// Together with the one-second interval this gives the child about 180 seconds (180 × 1 s,
        /// plus timer drift) to announce its endpoint before WaitStartCommunicationMessageAsync
        /// throws a TimeoutException.
        /// </summary>
        private const int StartCommunicationsIterationsCount = 180;
        private const int StartCommunicationPollingIntervalInSeconds = 1;
        /// <summary>
        /// Keep-alives send this zero-length buffer; it is shared by all sessions and never written
        /// to.
        /// </summary>
        private static readonly byte[] EmptyPayload = new byte[0];

        private readonly TimeSpan mTimeout;
        private readonly IDedicatedInstanceStarter mInstanceStarter;
        private readonly IRequestResponseLogger mRequestResponseLogger;
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;
        private readonly FilePath mExeFilePath;
        private readonly DedicatedInstanceInfo mDedicatedInstanceInfo;
        private readonly DedicatedInstanceKeepAliveSettings mKeepAliveSettings;
        private readonly Func<Task> mKeepAliveFunc;
        private readonly CancellationToken mWaitToStartCancellation;
        /// <summary>
        /// The token is copied in the constructor because OnProcessExitedEventHandler cancels and
        /// then disposes this source, and the wait loop keeps reading the copied token afterwards.
        /// </summary>
        private readonly CancellationTokenSource mWaitToStartCancellationTokenSource;
        private readonly PriorityAsyncLock mLock = new PriorityAsyncLock();
        private Timer mKeepAliveTimer;
        private Process mProcess;
        private TcpSender mSender;
        /// <summary>
        /// Both flags are written on the message-bus thread and read by the polling loop on another
        /// thread, hence volatile.
        /// </summary>
        private volatile bool mHasStarted;
        /// <summary>
        /// Zero means no start message arrived before mProcess was assigned, or the message named
        /// no process.
        /// </summary>
        private volatile int mEarlyRequestingProcessID;
        private bool mIsDisposed;
        /// <summary>
        /// Counts consecutive keep-alive send failures and goes back to zero after any successful
        /// send.
        /// </summary>
        private int mFailedKeepAliveCount;
        /// <summary>
        /// The request currently running under mLock, kept so process exit or Dispose can call Stop
        /// on it.
        /// </summary>
        private IStoppable mCurrentAction;
        /// <summary>
        /// Sessions take their SessionID from this counter, starting at 1; the ID prefixes every
        /// activity message.
        /// </summary>
        private static int NextSessionID = 1;

        public int SessionID { get; private set; }

        public event EventHandler ProcessStopped;

        public DedicatedInstanceSession(IDedicatedInstanceStarter instanceStarter,
            IRequestResponseLogger requestResponseLogger,
            BackgroundProcessReporter backgroundProcessReporter,
            DedicatedInstanceInfo dedicatedInstanceInfo,
            FilePath exeFilePath,
            TimeSpan timeout,
            DedicatedInstanceKeepAliveSettings keepAliveSettings)
        {
            mInstanceStarter = instanceStarter;
            mRequestResponseLogger = requestResponseLogger;
            mBackgroundProcessReporter = backgroundProcessReporter;

            mWaitToStartCancellationTokenSource = new CancellationTokenSource();
            mWaitToStartCancellation = mWaitToStartCancellationTokenSource.Token;

            SessionID = NextSessionID++;
            mTimeout = timeout;

            mExeFilePath = exeFilePath;
            mDedicatedInstanceInfo = dedicatedInstanceInfo;
            mKeepAliveSettings = keepAliveSettings;

            // InSyncWithMessages pings wait for the lock so they never interleave with a request,
            // while InParallel pings go straight to the socket. For other modes mKeepAliveFunc
            // stays null, and the Disabled mode never gets a timer.
            switch (mKeepAliveSettings.KeepAliveMode)
            {
                case DedicatedInstnaceKeepAliveMode.InSyncWithMessages:
                    mKeepAliveFunc = SendKeepAliveMessageLockingAsync;
                    break;

                case DedicatedInstnaceKeepAliveMode.InParallel:
                    mKeepAliveFunc = SendKeepAliveMessageAsync;
                    break;

                default:
                    // do nothing
                    return;
            }
        }

        /// <summary>
        /// Exceptions thrown inside the try are not propagated; they come back as a Failed result,
        /// while starter failures come back as Cancelled or WithException results.
        /// </summary>
        public async Task<StartDedicatedInstanceSessionResult> StartAsync(IDedicatedInstanceStarterAdditionalData additionalStartedData)
        {
            StartDedicatedInstanceSessionResult result = null;

            // The handler is registered before the process is launched, so a start message sent by
            // a fast child is not lost. It is removed in the finally block, so only messages
            // arriving during startup are handled.
            MessageBus.RegistedMessageHandler<StartTcpCommunicationReceivedMessage>(OnIntegrationMessageReceivedEventHandler);

            try
            {
                RegisterActivity("Starting new {0} instance", mDedicatedInstanceInfo.ApplicationName);

                var startResult = await mInstanceStarter.StartAsync(mExeFilePath, additionalStartedData).ConfigureAwait(continueOnCapturedContext:false);

                if (startResult.IsSuccessful)
                {
                    // A timeout, an early process exit or a start message from the wrong process
                    // throws here and becomes a Failed result in the catch.
                    await StartCommunicationWithNewProcessAsync(startResult.Process).ConfigureAwait(continueOnCapturedContext:false);
                    result = StartDedicatedInstanceSessionResult.Successful();
                }
                else if (startResult.Status == StartDedicatedInstanceStatus.Cancelled)
                {
                    result = StartDedicatedInstanceSessionResult.WithCancelledException(mDedicatedInstanceInfo.ApplicationName);
                }
                else
                {
                    RegisterActivity("Error while starting new {0} instance", mDedicatedInstanceInfo.ApplicationName);
                    result = StartDedicatedInstanceSessionResult.WithException(mDedicatedInstanceInfo.ApplicationName);
                }
            }
            catch (Exception exception)
            {
                RegisterActivity("Error while starting new dedicated instance");
                result = StartDedicatedInstanceSessionResult.Failed(exception);
            }
            finally
            {
                MessageBus.UnregistedMessageHandler<StartTcpCommunicationReceivedMessage>(OnIntegrationMessageReceivedEventHandler);
            }

            return result;
        }

        /// <summary>
        /// Requires a successful StartAsync, since the action uses mSender. The high-priority lock
        /// allows one request at a time and lets requests overtake keep-alives waiting in
        /// InSyncWithMessages mode.
        /// </summary>
        public async Task<SendTcpRequestResponseResult<TResponse>> SendRequestResponseMessageAsync<TResponse>(IntegrationMessage message,
            ResponseWaitingOptions responseWaitingOptions,
            CancellationToken cancellation)
        {
            using (await mLock.AcquireLockAsync(AsyncLockPriority.Hight, cancellation).ConfigureAwait(continueOnCapturedContext:false))
            {
                try
                {
                    var action = new SendTcpRequestResponseMessageAction<TResponse>(mRequestResponseLogger,
                        mSender,
                        new SendTcpRequestResponseMessageActionParams(message, mDedicatedInstanceInfo.MessageFormat, mTimeout, SessionID, responseWaitingOptions, cancellation));

                    mCurrentAction = action;

                    var result = await action.ExecuteAsync().ConfigureAwait(continueOnCapturedContext:false);

                    // A ConnectionFailed status is logged but still returned to the caller rather
                    // than thrown.
                    if (result.Status == SendTcpRequestResponseStatus.ConnectionFailed)
                    {
                        RegisterSendingMessageFailed(message);
                    }

                    return result;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                    RegisterSendingMessageFailed(message);
                    throw;
                }
                finally
                {
                    // Cleared so a later StopCurrentAction does not stop an action that has
                    // already finished.
                    mCurrentAction = null;
                }
            }
        }

        private void CreateAndStartKeepAliveTimerIfEnabled()
        {
            if (mKeepAliveSettings.KeepAliveMode == DedicatedInstnaceKeepAliveMode.Disabled)
            {
                return;
            }

            // The interval is converted to milliseconds, so 30 seconds becomes 30000.
            // System.Timers.Timer repeats by default and raises Elapsed on thread-pool threads.
            mKeepAliveTimer = new Timer(TimeSpan.FromSeconds(mKeepAliveSettings.KeepAliveIntervalInSeconds).TotalMilliseconds);
            mKeepAliveTimer.Elapsed += OnKeepAliveTimerElapsedEventHandler;
            mKeepAliveTimer.Start();
        }

        private void StopKeepAliveTimer()
        {
            if (mKeepAliveTimer != null)
            {
                // Ticks already queued may still run after this point, which is why the keep-alive
                // paths also check mIsDisposed.
                mKeepAliveTimer.Elapsed -= OnKeepAliveTimerElapsedEventHandler;
                mKeepAliveTimer.Stop();
                mKeepAliveTimer.Dispose();
            }
        }

        private async Task StartCommunicationWithNewProcessAsync(Process process)
        {
            mProcess = process;
            // Exited is raised only when EnableRaisingEvents is true.
            mProcess.EnableRaisingEvents = true;
            mProcess.Exited += OnProcessExitedEventHandler;

            // A start message that arrived before the process was known is checked here instead.
            var earlyRequestingProcessID = mEarlyRequestingProcessID;
            // For example, if an early message recorded PID 4120 but the started process is 4188,
            // startup fails. A zero value skips the check.
            if (earlyRequestingProcessID != 0 && earlyRequestingProcessID != mProcess.Id)
            {
                throw new Exception($"Session ID {SessionID} - {mDedicatedInstanceInfo.ApplicationName} start message came from another process");
            }

            RegisterActivity("Waiting for {0} to start", mDedicatedInstanceInfo.ApplicationName);

            await WaitStartCommunicationMessageAsync().ConfigureAwait(continueOnCapturedContext:false);

            RegisterActivity("{0} dedicated instance is running", mDedicatedInstanceInfo.ApplicationName);

            // The timer starts only once the start message has set mSender, because every ping is
            // sent through it.
            CreateAndStartKeepAliveTimerIfEnabled();
        }

        private async Task SendKeepAliveMessageAsync()
        {
            try
            {
                // A zero-length send to the endpoint the child announced; success clears the
                // failure streak.
                await mSender.SendAsync(EmptyPayload, mTimeout).ConfigureAwait(continueOnCapturedContext:false);
                mFailedKeepAliveCount = 0;
            }
            catch (SocketException)
            {
                if (mIsDisposed) // KeepAlive timer can be a little bit slower to stop than the this.Dispose()
                {
                    return;
                }

                mFailedKeepAliveCount++;
                RegisterActivity($"Failed to send KeepAlive to {mDedicatedInstanceInfo.ApplicationName} {mFailedKeepAliveCount} times");

                // Consecutive failures add up across timer ticks; a successful send resets the
                // count. The session disposes itself once the process has exited or the count
                // reaches MaxFailedKeepAliveCount.
                if (mProcess.HasExited || mFailedKeepAliveCount == mKeepAliveSettings.MaxFailedKeepAliveCount)
                {
                    Dispose();
                }
            }
            catch (Exception exception)
            {
                if (mIsDisposed) // KeepAlive timer can be a little bit slower to stop than the this.Dispose()
                {
                    return;
                }

                RegisterActivity("Unexpected error occurred while sending KeepAlive message");
                Log.Error(exception, "Error while sending KeepAlive package");
            }
        }

        private async Task SendKeepAliveMessageLockingAsync()
        {
            // Low priority makes a pending request acquire the lock before this ping.
            using (await mLock.AcquireLockAsync(AsyncLockPriority.Low).ConfigureAwait(continueOnCapturedContext:false))
            {
                await SendKeepAliveMessageAsync().ConfigureAwait(continueOnCapturedContext:false);
            }
        }

        private async Task WaitStartCommunicationMessageAsync()
        {
            // The delay comes before the checks, so even a child that already announced itself
            // costs at least one second of waiting.
            for (var iteration = 0; iteration < StartCommunicationsIterationsCount; ++iteration)
            {
                await Task.Delay(TimeSpan.FromSeconds(StartCommunicationPollingIntervalInSeconds)).ConfigureAwait(continueOnCapturedContext:false);

                // Set when OnProcessExitedEventHandler cancels the source, so a dead child fails
                // the wait at the next tick instead of after the full 180 seconds.
                if (mWaitToStartCancellation.IsCancellationRequested)
                {
                    throw new Exception($"Session ID {SessionID} - {mDedicatedInstanceInfo.ApplicationName} process exited");
                }

                if (mHasStarted)
                {
                    break;
                }
            }

            if (!mHasStarted)
            {
                throw new TimeoutException($"Session ID {SessionID} - Wating for {mDedicatedInstanceInfo.ApplicationName} to respond timed out");
            }
        }

        /// <summary>
        /// The timer is stopped first so no ping goes to a process being killed. Errors from Kill
        /// and from Process.Dispose are only logged, so teardown always reaches the final activity
        /// message.
        /// </summary>
        private void DestroySession()
        {
            RegisterActivity("Stopping {0} instance", mDedicatedInstanceInfo.ApplicationName);

            StopKeepAliveTimer();

            if (mProcess != null)
            {
                if (!mProcess.HasExited)
                {
                    try
                    {
                        RegisterActivity("Trying to kill the {0} process", mDedicatedInstanceInfo.ApplicationName);
                        mProcess.Kill();
                        RegisterActivity("{0} process killed successfully", mDedicatedInstanceInfo.ApplicationName);
                    }
                    catch (Exception exception)
                    {
                        Log.Error(exception, "Error while trying to kill {0} process", mDedicatedInstanceInfo.ApplicationName);
                        RegisterActivity("Error while trying to kill {0} process", mDedicatedInstanceInfo.ApplicationName);
                    }
                }
                else
                {
                    RegisterActivity("{0} process has already exited", mDedicatedInstanceInfo.ApplicationName);
                }

                try
                {
                    mProcess.Dispose();
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Error while disposing process");
                }
            }

            RegisterActivity("{0} instance stopped successfully", mDedicatedInstanceInfo.ApplicationName);
        }

        private void StopCurrentAction()
        {
            // Read once into a local because the finally block in SendRequestResponseMessageAsync
            // can clear the field concurrently.
            var currentAction = mCurrentAction;

            if (currentAction == null)
            {
                return;
            }

            try
            {
                currentAction.Stop();
            }
            catch (Exception exception)
            {
                // The error is logged on a separate task and not rethrown, so the exit handler and
                // Dispose carry on.
                Task.Run(() =>
                {
                    Log.Error(exception, "Error while stopping action");
                });
            }
        }

        private void RaiseProcessStopped()
        {
            ProcessStopped?.Invoke(this, EventArgs.Empty);
        }

        private void RegisterActivity(string message)
        {
            mBackgroundProcessReporter.RegisterActivity($"Session ID {SessionID} - {message}");
        }

        private void RegisterActivity(string format, params object[] args)
        {
            mBackgroundProcessReporter.RegisterActivity($"Session ID {SessionID} - {string.Format(format, args)}");
        }

        private void RegisterSendingMessageFailed(IntegrationMessage message)
        {
            RegisterActivity($"Sending message '{message.Type}' failed");
        }

        /// <summary>
        /// Runs on the bus during StartAsync. Messages for another RequesterID are ignored and left
        /// unhandled. If the child's PID is known and differs from the one in the message, the
        /// message is rejected. Otherwise the endpoint is accepted, and a later accepted message
        /// replaces mSender.
        /// </summary>
        private void OnIntegrationMessageReceivedEventHandler(StartTcpCommunicationReceivedMessage message)
        {
            var body = message.Message;

            if (mDedicatedInstanceInfo.RequesterID != body.RequesterID)
            {
                return; // This is not our message
            }

            var process = mProcess;

            // A RequestingProcessID of zero means the message names no process, and it is
            // accepted.
            if (body.RequestingProcessID != 0 && process != null && body.RequestingProcessID != process.Id)
            {
                message.Response = StartTcpCommunicationResponse.Rejected();
            }
            else
            {
                if (process == null)
                {
                    // The process is not assigned yet, so the PID is stored and compared in
                    // StartCommunicationWithNewProcessAsync once it is.
                    mEarlyRequestingProcessID = body.RequestingProcessID;
                }

                mHasStarted = true;
                mSender = new TcpSender(body.Address, body.Port);
                message.Response = StartTcpCommunicationResponse.Approved();
            }

            // Set for both approval and rejection, so the bus treats any message with our
            // RequesterID as answered.
            message.IsHandled = true;
        }

        private void OnKeepAliveTimerElapsedEventHandler(object sender, ElapsedEventArgs e)
        {
            if (mIsDisposed) // KeepAlive timer can be a little bit slower to stop than the this.Dispose()
            {
                return;
            }

            // The returned task is not awaited; SendKeepAliveMessageAsync handles its own
            // exceptions, so a ping that takes longer than the interval can overlap the next tick
            // in InParallel mode.
            mKeepAliveFunc();
        }

        private void OnProcessExitedEventHandler(object sender, EventArgs e)
        {
            // Stopping the in-flight request first lets a caller blocked on a dead process get a
            // result instead of waiting for its timeout.
            StopCurrentAction();

            RegisterActivity("{0} process exited", mDedicatedInstanceInfo.ApplicationName);

            // The check prevents cancelling and disposing the source a second time.
            if (!mWaitToStartCancellationTokenSource.IsCancellationRequested)
            {
                mWaitToStartCancellationTokenSource.Cancel();
                mWaitToStartCancellationTokenSource.Dispose();
            }

            // The handler is detached before ProcessStopped is raised, so subscribers see the
            // session already unhooked from the process.
            mProcess.Exited -= OnProcessExitedEventHandler;

            RaiseProcessStopped();
        }

        /// <summary>
        /// Can be called by the owner or from SendKeepAliveMessageAsync after repeated ping
        /// failures. mIsDisposed is set only after teardown, so a call after the first one has
        /// finished returns immediately.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }

            StopCurrentAction();

            DestroySession();

            mIsDisposed = true;

            GC.SuppressFinalize(this);
        }
    }
}
