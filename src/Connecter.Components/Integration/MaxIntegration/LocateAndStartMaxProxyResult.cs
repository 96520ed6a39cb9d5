/*
 * Describes the outcome of locating and starting a MaxProxy, built only through static factories
 * since the constructor is private; each factory sets its own mix of StartMaxProcessStatus, user
 * choice, exception and proxy, and IsSuccessful reads only the status.
 */
using System;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal class LocateAndStartMaxProxyResult
    {
        /// <summary>
        /// Leaves UserChoice at None and Proxy null; only the status marks the missing
        /// installations.
        /// </summary>
        public static LocateAndStartMaxProxyResult NoInstallationsFound()
        {
            return new LocateAndStartMaxProxyResult
            {
                StartMaxProcessStatus = StartMaxProcessStatus.InstallationsNotAvailable
            };
        }

        /// <summary>
        /// Exception defaults to null, so a failure status can be reported without an exception;
        /// UserChoice stays None.
        /// </summary>
        public static LocateAndStartMaxProxyResult Failed(StartMaxProcessStatus status, Exception ex = null)
        {
            return new LocateAndStartMaxProxyResult
            {
                StartMaxProcessStatus = status,
                Exception = ex
            };
        }

        /// <summary>
        /// Sets Proxy and pairs the Success status with the StartNewInstance choice.
        /// </summary>
        public static LocateAndStartMaxProxyResult Successful(MaxProxy proxy)
        {
            return new LocateAndStartMaxProxyResult
            {
                UserChoice = LocateAndStartMaxProxyUserChoise.StartNewInstance,
                StartMaxProcessStatus = StartMaxProcessStatus.Success,
                Proxy = proxy
            };
        }

        public static LocateAndStartMaxProxyResult Cancelled()
        {
            return new LocateAndStartMaxProxyResult
            {
                UserChoice = LocateAndStartMaxProxyUserChoise.Cancelled,
                StartMaxProcessStatus = StartMaxProcessStatus.None
            };
        }
        /// <summary>
        /// StartMaxProcessStatus stays at the constructor's None, so IsSuccessful is false.
        /// </summary>
        public static LocateAndStartMaxProxyResult StopCurrentInstance()
        {
            return new LocateAndStartMaxProxyResult
            {
                UserChoice = LocateAndStartMaxProxyUserChoise.StopCurrentInstance
            };
        }

        public Exception Exception { get; private set; }
        public StartMaxProcessStatus StartMaxProcessStatus { get; private set; }
        public LocateAndStartMaxProxyUserChoise UserChoice { get; private set; }

        public bool IsSuccessful => StartMaxProcessStatus == StartMaxProcessStatus.Success;
        
        public MaxProxy Proxy { get; private set; }

        /// <summary>
        /// Factories rely on these defaults for any property they leave unset.
        /// </summary>
        private LocateAndStartMaxProxyResult()
        {
            StartMaxProcessStatus = StartMaxProcessStatus.None;
            UserChoice = LocateAndStartMaxProxyUserChoise.None;

        }
    }
}
