/*
 * Sends one integration message over TCP and waits for the reply that arrives on MessageBus as a
 * ResponseReceivedMessage with a matching correlation ID. ExecuteAsync registers the handler
 * before sending, polls once a second until a typed response or an ErrorResponse is stored, then
 * wraps it in a SendIntegrationMessageResult, and unregisters the handler on every path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.IPC;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class SendTcpRequestResponseMessageAction<TResponse>
    {
        /// <summary>
        /// With IntervalInSeconds this gives a wait of about 60 × 1 = 60 seconds before a timeout.
        /// </summary>
        private const int IterationsCount = 60;
        private const int IntervalInSeconds = 1;

        private readonly TcpSender mTcpSender;
        private readonly IntegrationMessage mMessage;
        private readonly MessageFormat mMessageFormat;
        private readonly CancellationToken mCancellation;

        /// <summary>
        /// Filled by the bus handler and read by the polling loop, which ends once either field is
        /// non-null.
        /// </summary>
        private TResponse mResponse;
        private ErrorResponse mErrorResponse;

        public SendTcpRequestResponseMessageAction(TcpSender tcpSender,
            IntegrationMessage message,
            MessageFormat messageFormat,
            CancellationToken cancellation)
        {
            mTcpSender = tcpSender;
            mMessage = message;
            mMessageFormat = messageFormat;
            mCancellation = cancellation;
        }

        public async Task<SendIntegrationMessageResult<TResponse>> ExecuteAsync()
        {
            try
            {
                // Registering before the send means a reply that arrives quickly is not missed.
                MessageBus.RegistedMessageHandler<ResponseReceivedMessage>(OnResponseReceivedMessageHandler);

                await SendMessageAsync().ConfigureAwait(false);
                mCancellation.ThrowIfCancellationRequested();

                await WaitForResponseAsync().ConfigureAwait(false);

                mCancellation.ThrowIfCancellationRequested();

                return CreateResult();
            }
            finally
            {
                // Runs on success, timeout, cancellation and send failure alike, so a finished
                // action leaves no handler on the bus.
                MessageBus.UnregistedMessageHandler<ResponseReceivedMessage>(OnResponseReceivedMessageHandler);
            }
        }

        private async Task SendMessageAsync()
        {
            var serializer = IntegrationMessageSerializers.GetSerializer(mMessageFormat);
            await mTcpSender.SendAsync(serializer.Serialize(mMessage, System.Text.Encoding.UTF8), MaxTcpSettings.SendTimeout).ConfigureAwait(false);
        }

        private async Task WaitForResponseAsync()
        {
            var received = false;
            for (var i = 0; i < IterationsCount; i++)
            {
                // Task.Delay with the token throws TaskCanceledException once cancellation is
                // requested, so the loop can end before the second is up.
                await Task.Delay(TimeSpan.FromSeconds(IntervalInSeconds), mCancellation).ConfigureAwait(false);
                mCancellation.ThrowIfCancellationRequested();

                // The check comes only after each delay, so even an immediate reply is seen after
                // about one second.
                received = mErrorResponse != null || mResponse != null;
                if (received)
                    break;
            }

            // Thrown after all 60 checks come back empty; the finally in ExecuteAsync still
            // unregisters the handler.
            if (!received)
                throw new TimeoutException("Waiting for response timeout");
        }

        private SendIntegrationMessageResult<TResponse> CreateResult()
        {
            // An ErrorResponse takes precedence over a typed response if both were received.
            if (mErrorResponse != null)
                return SendIntegrationMessageResult<TResponse>.Failed(mErrorResponse);

            return SendIntegrationMessageResult<TResponse>.Successful(mResponse);
        }

        private void OnResponseReceivedMessageHandler(ResponseReceivedMessage message)
        {
            // Replies to other requests share the bus, so only the one whose CorrelationID equals
            // this message's Guid is kept.
            if (message.CorrelationID != mMessage.Guid)
                return;

            var errorResponse = message.Response as ErrorResponse;
            if (errorResponse != null)
                mErrorResponse = errorResponse;
            else
                mResponse = (TResponse)message.Response;
        }
    }

    internal class SendIntegrationMessageResult<TResponse>
    {
        /// <summary>
        /// One shared instance per TResponse, holding a default response and a fixed ErrorResponse
        /// text; its status makes IsSuccessful false.
        /// </summary>
        public static SendIntegrationMessageResult<TResponse> ServiceUnavailable =
            new SendIntegrationMessageResult<TResponse>(default(TResponse), new ErrorResponse("To setup 3ds Max dedicated instance go to Tools > Dedicated 3ds Max"), SendIntegrationMessageStatus.ServiceUnavailable);

        public static SendIntegrationMessageResult<TResponse> Failed(ErrorResponse errorResponse)
        {
            return new SendIntegrationMessageResult<TResponse>(default(TResponse), errorResponse, SendIntegrationMessageStatus.Failed);
        }

        public static SendIntegrationMessageResult<TResponse> Successful(TResponse response)
        {
            return new SendIntegrationMessageResult<TResponse>(response, null, SendIntegrationMessageStatus.Successful);
        }

        private SendIntegrationMessageResult(TResponse response, ErrorResponse errorResponse, SendIntegrationMessageStatus status)
        {
            Response = response;
            ErrorResponse = errorResponse;
            Status = status;
        }

        public bool IsSuccessful => Status == SendIntegrationMessageStatus.Successful;

        public bool HasFailed => !IsSuccessful;

        public TResponse Response { get; private set; }

        public ErrorResponse ErrorResponse { get; private set; }

        public SendIntegrationMessageStatus Status { get; private set; }
    }
}
