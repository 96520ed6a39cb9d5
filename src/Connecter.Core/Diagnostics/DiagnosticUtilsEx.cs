namespace Connecter.Diagnostics
{
    using System.Diagnostics;
    using Connecter.Composition;
    using Connecter.Services;


    /// <summary>
    /// Helpers for working with system diagnostics
    /// </summary>
    public static class DiagnosticUtilsEx
    {
        /// <summary>
        /// Resolved lazily on first use and cached; Reset clears it so the next call resolves it
        /// again.
        /// </summary>
        private static IDispatcherService mDispatcher = null;

        internal static void Reset()
        {
            mDispatcher = null;
        }


        /// <summary>
        /// Returns TRUE if called on the application UI thread
        /// </summary>
        /// <returns></returns>
        public static bool IsCalledOnUIThread()
        {
            if (mDispatcher == null)
            {
                mDispatcher = CompositionCore.Get<IDispatcherService>();
            }
            return mDispatcher.IsApplicationDispatcherThread();
        }

        /// <summary>
        /// Calls to this method, including evaluation of their arguments, are removed unless DEBUG
        /// is defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void VerifyPropertyExists(string propertyName, object instance)
        {
        }
        
    }
}
