/*
 * Describes the outcome of locating and starting an app proxy by pairing a start status with the
 * user's choice, and can only be built through its static factory methods because the constructor
 * is private. Callers read IsSuccessful or HasFailed, then Proxy on success or Exception on
 * failure.
 */
using System;

namespace Connecter.Components.Integration
{
    class LocateAndStartAppProxyResult
    {
        public static LocateAndStartAppProxyResult NoInstallationsFound()
        {
            return new LocateAndStartAppProxyResult
            {
                StartAppProcessStatus = StartAppProcessStatus.InstallationsNotAvailable
            };
        }

        /// <summary>
        /// ex defaults to null, so Exception can be null even on a failed result.
        /// </summary>
        public static LocateAndStartAppProxyResult Failed(StartAppProcessStatus status, Exception ex = null)
        {
            return new LocateAndStartAppProxyResult
            {
                StartAppProcessStatus = status,
                Exception = ex
            };
        }

        public static LocateAndStartAppProxyResult Successful(DedicatedInstanceProxy proxy)
        {
            return new LocateAndStartAppProxyResult
            {
                UserChoice = LocateAndStartAppProxyUserChoise.StartNewInstance,
                StartAppProcessStatus = StartAppProcessStatus.Success,
                Proxy = proxy
            };

        }

        public static LocateAndStartAppProxyResult Cancelled()
        {
            return new LocateAndStartAppProxyResult()
            {
                UserChoice = LocateAndStartAppProxyUserChoise.Cancelled,
                StartAppProcessStatus = StartAppProcessStatus.None
            };

        }

        /// <summary>
        /// Only UserChoice is set, so the status stays None from the constructor and HasFailed
        /// reports true.
        /// </summary>
        public static LocateAndStartAppProxyResult StopCurrentInstance()
        {
            return new LocateAndStartAppProxyResult()
            {
                UserChoice = LocateAndStartAppProxyUserChoise.StopCurrentInstance,
            };
        }

        public Exception Exception { get; private set; }
        public StartAppProcessStatus StartAppProcessStatus { get; private set; }

        public LocateAndStartAppProxyUserChoise UserChoice { get; private set; }

        /// <summary>
        /// Only Success counts: for example, Cancelled() sets the status to None, so IsSuccessful
        /// is false and HasFailed is true.
        /// </summary>
        public bool IsSuccessful => StartAppProcessStatus == StartAppProcessStatus.Success;

        public bool HasFailed => !IsSuccessful;
        /// <summary>
        /// Set only by Successful; every other factory leaves it null.
        /// </summary>
        public DedicatedInstanceProxy Proxy { get; private set; }

        private LocateAndStartAppProxyResult()
        {
            StartAppProcessStatus = StartAppProcessStatus.None;
            UserChoice = LocateAndStartAppProxyUserChoise.None;
        }
    }
}
