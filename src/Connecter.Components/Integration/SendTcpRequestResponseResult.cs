/*
 * Describes how one TCP request/response exchange ended. Values are set only through four factory
 * methods, each fixing the status and filling just the fields that fit it, with the rest left null
 * or default.
 */
using System;

namespace Connecter.Components.Integration
{
    class SendTcpRequestResponseResult<TResponse>
    {
        /// <summary>
        /// Only Successful counts as success, so a reply that carried an ErrorResponse still
        /// reports HasFailed.
        /// </summary>
        public bool HasFailed => !this.IsSuccessful;
        public bool IsSuccessful => Status == SendTcpRequestResponseStatus.Successful;
        public TResponse Response { get; private set; }
        public ErrorResponse ErrorResponse { get; private set; }
        public SendTcpRequestResponseStatus Status { get; private set; }
        public Exception Exception { get; private set; }

        SendTcpRequestResponseResult(TResponse response, ErrorResponse errorResponse, SendTcpRequestResponseStatus status, Exception exception)
        {
            this.Response = response;
            this.ErrorResponse = errorResponse;
            this.Status = status;
            this.Exception = exception;
        }

        public static SendTcpRequestResponseResult<TResponse> Successful(TResponse response)
        {
            return new SendTcpRequestResponseResult<TResponse>(response, null, SendTcpRequestResponseStatus.Successful, null);
        }

        public static SendTcpRequestResponseResult<TResponse> WithErrorResponse(ErrorResponse errorResponse)
        {
            // Response is default(TResponse) in every non-successful result: null for reference
            // types, a zero-like value for value types.
            return new SendTcpRequestResponseResult<TResponse>(default(TResponse), errorResponse, SendTcpRequestResponseStatus.ReceivedError, null);
        }

        /// <summary>
        /// Used both for socket errors and for a stopped action, so Exception tells which one
        /// occurred.
        /// </summary>
        public static SendTcpRequestResponseResult<TResponse> ConnectionFailed(Exception exception)
        {
            return new SendTcpRequestResponseResult<TResponse>(default(TResponse), null, SendTcpRequestResponseStatus.ConnectionFailed, exception);
        }

        public static SendTcpRequestResponseResult<TResponse> WaitingForResponseTimeout(TimeoutException exception)
        {
            return new SendTcpRequestResponseResult<TResponse>(default(TResponse), null, SendTcpRequestResponseStatus.WaitingForResponseTimeout, exception);
        }
    }
}
