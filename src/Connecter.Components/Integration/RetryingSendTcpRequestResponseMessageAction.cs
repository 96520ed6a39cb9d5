/*
 * Sends a TCP request and waits for the response, repeating the attempt on two kinds of failure.
 * Each attempt builds a new SendTcpRequestResponseMessageAction from the same logger, sender and
 * parameters. An error response with code 5 is checked against a receive limit of three, a
 * ConnectionFailed status is counted against RetryOptions.RetriesCount, and any other result ends
 * the loop. The last result is returned even when retries run out, and cancellation is checked
 * before each attempt and during each wait.
 */
using Connecter.IPC;
using System;
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
    internal class RetryingSendTcpRequestResponseMessageAction<TResponse>
    {
        private const int MaxFailedReceiveMessagesRetries = 3;

        private readonly TcpSender mTcpSender;
        private readonly IRequestResponseLogger mRequestResponseLogger;
        private readonly RetryingSendTcpRequestResponseMessageActionParams mParams;

        public RetryingSendTcpRequestResponseMessageAction(TcpSender tcpSender, RetryingSendTcpRequestResponseMessageActionParams prms)
            : this(NoLoggingRequestResponseLogger.Instance, tcpSender, prms)
        {
        }

        public RetryingSendTcpRequestResponseMessageAction(IRequestResponseLogger requestResponseLogger, TcpSender tcpSender, RetryingSendTcpRequestResponseMessageActionParams prms)
        {
            this.mRequestResponseLogger = requestResponseLogger;
            this.mTcpSender = tcpSender;
            this.mParams = prms;
        }

        public async Task<SendTcpRequestResponseResult<TResponse>> ExecuteAsync()
        {
            SendTcpRequestResponseResult<TResponse> result = null;


            int retries = 0;
            int receiveRetries = 0;

            bool shouldRetry = true;
            while (shouldRetry)
            {
                bool receiveRetryNeeded = false;

                // Cancellation throws here instead of returning the previous attempt's result.
                mParams.Cancellation.ThrowIfCancellationRequested();

                result = await this.ExecuteActionAsync().ConfigureAwait(false);

                // The first two code 5 failures are retried without touching the general counter.
                // From the third one on, each falls through and uses up a general retry.
                if (HasClientFailedToReceiveTheMessage(result))
                {
                    receiveRetries++;
                    receiveRetryNeeded = receiveRetries < MaxFailedReceiveMessagesRetries;
                }
                else if (result.Status != SendTcpRequestResponseStatus.ConnectionFailed)
                {
                    break;
                }

                if (receiveRetryNeeded)
                {
                    shouldRetry = true;
                }
                else
                {
                    // ConnectionFailed results and code 5 results from the third on land here.
                    // With RetriesCount 3 and repeated ConnectionFailed, attempts 1 and 2 are each
                    // followed by a wait and attempt 3 is returned, so RetriesCount is the total
                    // number of attempts, and 0 or 1 means a single attempt.
                    retries++;
                    shouldRetry = retries < mParams.RetryOptions.RetriesCount;
                }

                if (shouldRetry)
                {
                    // If the token fires during the wait, Task.Delay throws a
                    // TaskCanceledException.
                    await Task.Delay(mParams.RetryOptions.RetryInterval, mParams.Cancellation).ConfigureAwait(false);
                }
            }

            return result;
        }

        private async Task<SendTcpRequestResponseResult<TResponse>> ExecuteActionAsync()
        {
            // Each attempt gets its own action object, built from the same parameters.
            var sendMessageAction = new SendTcpRequestResponseMessageAction<TResponse>(this.mRequestResponseLogger, this.mTcpSender, this.mParams);

            return await sendMessageAction.ExecuteAsync().ConfigureAwait(false);
        }

        private bool HasClientFailedToReceiveTheMessage(SendTcpRequestResponseResult<TResponse> result)
        {

            // A result without an error response is never treated as a receive failure.
            return result.ErrorResponse != null && result.ErrorResponse.ErrorCode == 5;
        }
    }
}
