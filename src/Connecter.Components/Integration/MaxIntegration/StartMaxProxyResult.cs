/*
 * Carries the outcome of starting the proxy and can be built only through the two factory methods.
 * A result counts as successful exactly when it holds no exception.
 */
using System;

namespace Connecter.Components.Integration.MaxIntegration
{
    class StartMaxProxyResult
    {
        public static StartMaxProxyResult Failed(Exception ex)
        {
            return new StartMaxProxyResult(){Exception = ex};
        }
        
        public static StartMaxProxyResult Successful()
        {
            return new StartMaxProxyResult();
        }

        public bool IsSuccessful { get { return this.Exception == null; } }
        public bool HasFailed { get { return !this.IsSuccessful; } }
        public Exception Exception { get; private set; }
        /// <summary>
        /// The private constructor makes callers go through Failed or Successful.
        /// </summary>
        private StartMaxProxyResult() {}
    }
}
