/*
 * Carries the outcome of copying external files: fault and cancel flags, the exception, the count
 * of copied files and each failed file.
 */
using System;
using System.Collections.Generic;

namespace Connecter.ViewModels.ExternalFiles
{
    internal sealed class CopyExternalFilesResult
    {
        public bool IsFaulted { get; set; }

        public Exception Exception { get; set; }

        public int CopiedFilesCount { get; set; }

        /// <summary>
        /// Each entry pairs a failed file with its exception; the list is created in the
        /// constructor and its setter is private, so it is never null.
        /// </summary>
        public List<Tuple<Exception, ExternalFileViewModel>> FailedFiles { get; private set; }

        public bool IsCanceled { get; set; }

        public CopyExternalFilesResult()
        {
            FailedFiles = new List<Tuple<Exception, ExternalFileViewModel>>();
        }
    }
}
