/*
 * Two result types, one for starting a proxy and one for starting a dedicated instance session,
 * each defined only by an optional exception: success means the exception is null and failure
 * means it is set. Private constructors leave the static factories as the only way to build either
 * type. The session result also offers ready-made failures naming the application, one with a
 * plain Exception and one with OperationCanceledException, so callers can tell cancellation apart
 * by exception type.
 */
using System;

namespace Connecter.Components.Integration
{
    internal class StartProxyResult
    {
        /// <summary>
        /// Passing null gives a result that reports success, because IsSuccessful checks only for a
        /// null exception.
        /// </summary>
        public static StartProxyResult Failed(Exception ex)
        {
            return new StartProxyResult() { Exception = ex };
        }

        public static StartProxyResult Successful()
        {
            return new StartProxyResult();
        }

        public bool IsSuccessful => this.Exception == null;

        public bool HasFailed => !this.IsSuccessful;

        public Exception Exception { get; private set; }

        private StartProxyResult()
        {

        }
    }

    internal class StartDedicatedInstanceSessionResult
    {
        public static StartDedicatedInstanceSessionResult Successful()
        {
            return new StartDedicatedInstanceSessionResult();
        }
        /// <summary>
        /// As with the proxy result, a null exception here yields a result that counts as
        /// successful.
        /// </summary>
        public static StartDedicatedInstanceSessionResult Failed(Exception ex)
        {
            return new StartDedicatedInstanceSessionResult()
            {
                Exception = ex
            };
        }

        /// <summary>
        /// Example: appName "Studio" gives the message "Starting Studio dedicated instance failed".
        /// </summary>
        public static StartDedicatedInstanceSessionResult WithException(string appName)
        {
            return StartDedicatedInstanceSessionResult.Failed(new Exception(String.Format("Starting {0} dedicated instance failed", appName)));
        }

        public static StartDedicatedInstanceSessionResult WithCancelledException(string appName)
        {
            // Uses the same text as WithException, so only the exception type marks the failure as
            // a cancellation.
            return StartDedicatedInstanceSessionResult.Failed(new OperationCanceledException(String.Format("Starting {0} dedicated instance failed", appName)));
        }


        public bool IsSuccessful => this.Exception == null;

        public bool HasFailed => !this.IsSuccessful;

        public Exception Exception { get; private set; }

        private StartDedicatedInstanceSessionResult()
        {

        }
    }
}
