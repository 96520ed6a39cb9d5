/*
 * Diagnostic helpers that resolve the dispatcher service from composition once and cache it; Reset
 * clears the cache so the next check resolves it again.
 */
using System.Diagnostics;
using Connecter.Services;
using Connecter.Composition;

namespace Connecter.Diagnostics
{
    public static class DiagnosticUtilsEx
    {
        internal static void Reset()
        {
            mDispatcher = null;
        }

        /// <summary>
        /// Returns true, if called on the Dispatcher's thread.
        /// </summary>
        public static bool IsCalledOnUIThread()
        {
            if (mDispatcher == null)
            {
                mDispatcher = CompositionCore.Get<IDispatcherService>();
            }

            return mDispatcher.IsApplicationDispatcherThread();
        }
      

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are dropped from builds that
        /// don't define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void VerifyPropertyExists(string propertyName, object instance)
        {
        }

        private static IDispatcherService mDispatcher;
    }
}
