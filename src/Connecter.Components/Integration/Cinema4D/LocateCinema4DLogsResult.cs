/*
 * Outcome of a log search: it holds either the exception that stopped the search or the log paths
 * found.
 */
using Connecter.IO;

using System;
using System.Collections.Generic;

using Path = System.IO.Path;

namespace Connecter.Components.Integration.Cinema4D
{
    class LocateCinema4DLogsResult
    {
        internal static LocateCinema4DLogsResult Failed(Exception ex)
        {
            return new LocateCinema4DLogsResult(){ Exception = ex };
        }

        internal static LocateCinema4DLogsResult Successful(IEnumerable<FilePath> logFilePaths)
        {
            return new LocateCinema4DLogsResult(){ LogFilePaths = logFilePaths };
        }

        /// <summary>
        /// HasFailed and IsSuccessful both depend only on Exception: a result is successful exactly
        /// when Exception is null.
        /// </summary>
        public bool HasFailed
        {
            get
            {
                return !IsSuccessful;
            }
        }

        public bool IsSuccessful
        {
            get
            {
                return Exception == null;
            }
        }

        public Exception Exception { get; private set; }

        /// <summary>
        /// Only Successful sets this, so it is null on failed results.
        /// </summary>
        public IEnumerable<FilePath> LogFilePaths { get; private set; }

        /// <summary>
        /// The private constructor means results can be created only through Failed or Successful.
        /// </summary>
        private LocateCinema4DLogsResult()
        {
        }
    }
}
