/*
 * Sends one serialized message over TCP and waits for the reply whose correlation ID matches the
 * message's Guid, then turns the outcome into a SendTcpRequestResponseResult. ExecuteAsync runs
 * the steps in order: hook message-bus handlers, send, register for cancellation, start a one-shot
 * timeout timer, then await a TaskCompletionSource. The bus handlers, the timer, the cancellation
 * callback and Stop race to complete that one source. Whichever completes it first decides the
 * result, and later attempts are ignored because only the Try methods are used. A finally block
 * undoes the handlers, timer and registration whatever the outcome.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.IPC;

namespace Connecter.Components.Integration
{
    class SendTcpRequestResponseMessageAction<TResponse> : IStoppable
    {
        /// <summary>
        /// Completed with true when a response or receive error arrives, faulted by Stop or the
        /// timer, or cancelled through the token.
        /// </summary>
        readonly TaskCompletionSource<bool> mWaitingForResponseTCS = new TaskCompletionSource<bool>();
        readonly TcpSender mTcpSender;
        readonly IRequestResponseLogger mRequestResponseLogger;
        readonly SendTcpRequestResponseMessageActionParams mParams;
        /// <summary>
        /// Set by the bus handlers before the source is completed, then read by CreateResult after
        /// the await.
        /// </summary>
        TResponse mResponse;
        ErrorResponse mErrorResponse;
        System.Timers.Timer mResponseTimeoutTimer;
        CancellationTokenRegistration? mCancellationTokenRegistration;

        public SendTcpRequestResponseMessageAction(TcpSender tcpSender, SendTcpRequestResponseMessageActionParams prms)
            : this(NoLoggingRequestResponseLogger.Instance, tcpSender, prms)
        {
        }

        public SendTcpRequestResponseMessageAction(IRequestResponseLogger requestResponseLogger, TcpSender tcpSender, SendTcpRequestResponseMessageActionParams prms)
        {
            mRequestResponseLogger = requestResponseLogger;
            mTcpSender = tcpSender;
            mParams = prms;
        }

        public async Task<SendTcpRequestResponseResult<TResponse>> ExecuteAsync()
        {
            SendTcpRequestResponseResult<TResponse> result = null;

            try
            {
                // Handlers are hooked before sending, so a reply that comes back before the wait
                // begins is still recorded and completes the source, and the later await then
                // finishes at once.
                this.HookMessagesHandlers();

                try
                {
                    await this.SendMessageAsync().ConfigureAwait(false);
                    mParams.Cancellation.ThrowIfCancellationRequested();
                    await this.WaitForResponseAsync().ConfigureAwait(false);
                    // Cancellation is not caught here: an OperationCanceledException from these
                    // checks, or from awaiting a cancelled source, leaves ExecuteAsync after the
                    // finally block has run.
                    mParams.Cancellation.ThrowIfCancellationRequested();

                    result = this.CreateResult();
                }
                catch (ActionStoppedException e)
                {
                    // Stop ends the wait with ActionStoppedException, so a stopped action reports
                    // ConnectionFailed, the same status as a socket error.
                    result = SendTcpRequestResponseResult<TResponse>.ConnectionFailed(e);
                }
                catch (SocketException e)
                {
                    result = SendTcpRequestResponseResult<TResponse>.ConnectionFailed(e);
                }
                catch (TimeoutException e)
                {
                    result = SendTcpRequestResponseResult<TResponse>.WaitingForResponseTimeout(e);
                }
            }
            finally
            {
                // Unhooking comes first so late bus messages no longer reach this action; the
                // timer and registration cleanups each check whether they were ever created.
                this.UnhookMessageHandlers();
                this.DestroyResponseTimeoutTimer();
                this.UnregisterFromCancellationToken();
            }

            return result;
        }

        public void Stop()
        {
            // May be called before or during the wait; if the source is already completed this
            // does nothing.
            mWaitingForResponseTCS.TrySetException(new ActionStoppedException("Action was stopped"));
        }

        async Task SendMessageAsync()
        {
            IIntegrationMessageSerializer serializer = IntegrationMessageSerializers.GetSerializer(mParams.MessageFormat);

            mRequestResponseLogger.RequestSent(mParams.SessionID, mParams.Message);

            // The request is logged before sending, so it is recorded even when the send then
            // fails.
            await mTcpSender.SendAsync(serializer.Serialize(mParams.Message, mParams.Encoding), mParams.TcpRequestTimeout).ConfigureAwait(false);
        }

        async Task WaitForResponseAsync()
        {
            // The timeout clock starts only after the send has finished, so TcpRequestTimeout
            // bounds the send and ResponseWaitingOptions.Interval bounds the wait separately.
            this.RegisterCancellationTokenCallback();
            this.StartTimeoutTimer();

            await mWaitingForResponseTCS.Task.ConfigureAwait(false);
        }

        void StartTimeoutTimer()
        {
            mResponseTimeoutTimer = new System.Timers.Timer();
            // One-shot: it fires once after the interval, e.g. an interval of 30 seconds becomes
            // 30000 ms.
            mResponseTimeoutTimer.AutoReset = false;
            mResponseTimeoutTimer.Interval = mParams.ResponseWaitingOptions.Interval.TotalMilliseconds;
            mResponseTimeoutTimer.Elapsed += OnResponseTimeoutTimerElapsedEventHandler;
            mResponseTimeoutTimer.Start();
        }

        void DestroyResponseTimeoutTimer()
        {
            if (mResponseTimeoutTimer != null)
            {
                mResponseTimeoutTimer.Elapsed -= OnResponseTimeoutTimerElapsedEventHandler;
                mResponseTimeoutTimer.Stop();
                mResponseTimeoutTimer.Dispose();
                mResponseTimeoutTimer = null;
            }
        }

        SendTcpRequestResponseResult<TResponse> CreateResult()
        {
            if (mErrorResponse != null)
            {
                return SendTcpRequestResponseResult<TResponse>.WithErrorResponse(mErrorResponse);
            }
            else
            {
                return SendTcpRequestResponseResult<TResponse>.Successful(mResponse);
            }
        }

        void HookMessagesHandlers()
        {
            MessageBus.RegistedMessageHandler<ResponseReceivedMessage>(OnResponseReceivedMessageHandler);

            if (mParams.SessionDetails != null)
            {
                MessageBus.RegistedMessageHandler<ErrorWhileReceivingData>(OnErrorWhileReceivingDataMessageHandler);
            }
        }

        void UnhookMessageHandlers()
        {
            MessageBus.UnregistedMessageHandler<ResponseReceivedMessage>(OnResponseReceivedMessageHandler);

            if (mParams.SessionDetails != null)
            {
                MessageBus.UnregistedMessageHandler<ErrorWhileReceivingData>(OnErrorWhileReceivingDataMessageHandler);
            }
        }

        void RegisterCancellationTokenCallback()
        {
            try
            {
                // If the token is already cancelled, Register runs OnCancelledCallback immediately
                // and the source is cancelled at once.
                mCancellationTokenRegistration = mParams.Cancellation.Register(OnCancelledCallback);
            }
            catch (ObjectDisposedException)
            {
                // The cancellation token source was disposed before we could register to it.
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while registering to cancellation token");
            }

            // Runs even when registration failed, so a token that is already cancelled still stops
            // the action here.
            mParams.Cancellation.ThrowIfCancellationRequested();
        }

        void UnregisterFromCancellationToken()
        {
            try
            {
                if (mCancellationTokenRegistration.HasValue)
                {
                    mCancellationTokenRegistration.Value.Dispose();
                    mCancellationTokenRegistration = null;
                }
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while disposing cancellation token registration");
            }
        }

        void OnCancelledCallback()
        {
            mWaitingForResponseTCS.TrySetCanceled();
        }

        void OnResponseReceivedMessageHandler(ResponseReceivedMessage message)
        {
            // Every response on the bus reaches this handler; only the one whose CorrelationID
            // equals the request Guid is taken.
            if (message.CorrelationID == mParams.Message.Guid)
            {
                mRequestResponseLogger.ResponseReceived(mParams.SessionID, message.MessageMetadata, message.Response);

                // An ErrorResponse is kept separately so CreateResult reports ReceivedError; any
                // other response is cast to TResponse.
                if (message.Response is ErrorResponse)
                {
                    mErrorResponse = (ErrorResponse)message.Response;
                }
                else
                {
                    mResponse = (TResponse)message.Response;
                }

                mWaitingForResponseTCS.TrySetResult(true);
            }
        }

        void OnErrorWhileReceivingDataMessageHandler(ErrorWhileReceivingData message)
        {
            // Hooked only when SessionDetails is set; a receive failure on this session ends the
            // wait with a locally built error response instead of waiting for the timeout.
            if (message.SessionDetails == mParams.SessionDetails)
            {
                mErrorResponse = new ErrorResponse(5, "Receiving message failed");
                mWaitingForResponseTCS.TrySetResult(true);
            }
        }

        void OnResponseTimeoutTimerElapsedEventHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            // A pending TaskCompletionSource task reports WaitingForActivation, so the timeout is
            // applied only while no other outcome has completed it; the timer raises this event on
            // a thread-pool thread.
            if (mWaitingForResponseTCS.Task.Status == TaskStatus.WaitingForActivation)
            {
                mWaitingForResponseTCS.TrySetException(new TimeoutException("Waiting for response timeout"));
            }
        }
    }
}
