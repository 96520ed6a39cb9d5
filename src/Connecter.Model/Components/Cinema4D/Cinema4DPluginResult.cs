/*
 * Outcome of one install, uninstall or update step. Success and failure are told apart only by
 * whether an exception is stored; the installation record travels along when one is known.
 */
using System;

namespace Connecter.Model.Components.Cinema4D
{
    class Cinema4DPluginResult
    {
        /// <summary>
        /// The installation is optional because InstallPlugin can fail before any record exists.
        /// </summary>
        public static Cinema4DPluginResult Failed(Exception ex, Cinema4DInstallationInfo installation = null)
        {
            return new Cinema4DPluginResult() { Exception = ex, Installation = installation };
        }

        public static Cinema4DPluginResult Successful(Cinema4DInstallationInfo installation)
        {
            return new Cinema4DPluginResult() { Installation = installation };
        }

        private Cinema4DPluginResult()
        {

        }

        public bool IsSuccessful
        {
            get { return Exception == null; }
        }

        public bool IsFailed
        {
            get { return Exception != null; }
        }

        /// <summary>
        /// Lets callers tell permission failures, such as being unable to write into the plugins
        /// folder, apart from other errors.
        /// </summary>
        public bool HasFailedWithUnauthorizedAccess
        {
            get { return Exception is UnauthorizedAccessException; }
        }

        public Exception Exception { get; private set; }
        public Cinema4DInstallationInfo Installation { get; private set; }
    }
}
