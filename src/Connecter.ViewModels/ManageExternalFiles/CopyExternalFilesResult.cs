/*
 * Outcome filled in by CopyExternalFilesAction: the number of files copied, each skipped file with
 * its exception, and whole-run cancellation or failure along with its exception.
 */
using System;
using System.Collections.Generic;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal sealed class CopyExternalFilesResult
	{
		public CopyExternalFilesResult ()
		{
			FailedFiles = new List<Tuple<Exception, ExternalFileViewModel>> ();
		}

		public bool HasFailed { get; set; }
		public bool IsCanceled { get; set; }
		public Exception Exception { get; set; }
		public int CopiedFilesCount { get; set; }
		public List<Tuple<Exception, ExternalFileViewModel>> FailedFiles { get; private set; }
	}
}
