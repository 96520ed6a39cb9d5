/*
 * Turns the low-level SendTcpRequestResponseResult into a result that is Successful, Failed or
 * ServiceUnavailable. A received error becomes Failed with the error response. Any other status
 * throws the exception stored in the source result. The non-generic class lets callers write
 * CreateFromOrThrow(result) and have TResponse inferred from the argument.
 */
using System;
using System.Linq;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// Result of <see cref="ITcpIntegrationMessengerService.SendTcpRequestResponse"/> operation.
    /// </summary>
    internal class SendIntegrationMessageResult
    {
        /// <summary>
        /// Creates new <see cref="SendIntegrationMessageResult{TResponse}"/> from <paramref name="result"/>.
        /// </summary>
        /// <exception cref="Exception">If the status of the given <paramref name="result"/> is different from Successful or ReceivedError</exception>
        public static SendIntegrationMessageResult<TResponse> CreateFromOrThrow<TResponse>(SendTcpRequestResponseResult<TResponse> result)
        {
            // Generic type inference works on method arguments but not on a class name, which is
            // why this forwarding overload exists.
            return SendIntegrationMessageResult<TResponse>.CreateFromOrThrow(result);
        }
    }

    /// <summary>
    /// Result of <see cref="ITcpIntegrationMessengerService.SendTcpRequestResponse"/> operation.
    /// </summary>
    internal class SendIntegrationMessageResult<TResponse>
    {
        /// <summary>
        /// Creates new <see cref="SendIntegrationMessageResult{TResponse}"/> from <paramref name="result"/>.
        /// </summary>
        /// <exception cref="Exception">If the status of the given <paramref name="result"/> is different from Successful or ReceivedError</exception>
        public static SendIntegrationMessageResult<TResponse> CreateFromOrThrow(SendTcpRequestResponseResult<TResponse> result)
        {
            // Only Successful and ReceivedError become result objects; a timeout, disconnect or
            // any other status ends in the throw below.
            switch ( result.Status )
            {
                case SendTcpRequestResponseStatus.Successful:
                    return SendIntegrationMessageResult<TResponse>.Successful (result.Response);
                case SendTcpRequestResponseStatus.ReceivedError:
                    return SendIntegrationMessageResult<TResponse>.Failed (result.ErrorResponse);
                default:
                    throw result.Exception;
            }
        }

        public static SendIntegrationMessageResult<TResponse> ServiceUnavailable(string errorMessage)
        {
            // ServiceUnavailable is never produced by CreateFromOrThrow. It is built directly by
            // callers with a CommonErrorCodes.ServiceUnavailable error that carries their message.
            return new SendIntegrationMessageResult<TResponse>(default(TResponse), new ErrorResponse(CommonErrorCodes.ServiceUnavailable, errorMessage), SendIntegrationMessageStatus.ServiceUnavailable);
        }

        public static SendIntegrationMessageResult<TResponse> Failed (ErrorResponse errorResponse)
        {
            return new SendIntegrationMessageResult<TResponse> (default(TResponse), errorResponse, SendIntegrationMessageStatus.Failed);
        }

        public static SendIntegrationMessageResult<TResponse> Successful (TResponse response)
        {
            return new SendIntegrationMessageResult<TResponse>(response, null, SendIntegrationMessageStatus.Successful);
        }

        public bool IsSuccessful
        {
            get
            {
                return Status == SendIntegrationMessageStatus.Successful;
            }
        }

        /// <summary>
        /// True for both Failed and ServiceUnavailable, so check Status when the two must be told
        /// apart.
        /// </summary>
        public bool HasFailed
        {
            get
            {
                return !IsSuccessful;
            }
        }

        public TResponse Response { get; private set; }
        public ErrorResponse ErrorResponse { get; private set; }
        public SendIntegrationMessageStatus Status { get; private set; }
        
        /// <summary>
        /// The factories are the only way to build an instance. Response is default(TResponse) on
        /// every non-successful result, and ErrorResponse is null only on success.
        /// </summary>
        private SendIntegrationMessageResult(TResponse response, ErrorResponse errorResponse, SendIntegrationMessageStatus status)
        {
            Response = response;
            ErrorResponse = errorResponse;
            Status = status;
        }
    }
}
