/*
 * Turns a copy result into a one-line status. A failure gives only an error reason. Otherwise the
 * status reports copied and failed counts, with an interruption note in front when the copy was
 * canceled.
 */
using System;
using System.Security;
using System.Text;

using Connecter.Model;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal static class CopyExternalFilesStatusBuilder
	{
		public static string Build (CopyExternalFilesResult result)
		{
			var sb = new StringBuilder();

			if (result.HasFailed)
			{
				sb.Append("Copying error:");
				sb.Append(" ");

				var ex = result.Exception;
				// Only security and access-denied exceptions get a specific reason. Any other
				// exception, or none at all, reads as unknown.
				if (ex is SecurityException || ex is UnauthorizedAccessException)
				{
					sb.Append("destination folder is not accessible");
				}
				else
				{
					sb.Append("unknown");
				}
			}
			else
			{
				if (result.IsCanceled)
				{
					sb.Append("Copying error: user-interrupted");
					sb.Append(" ");
				}

				// After a cancel with zero files copied, the copied count is left out. Without a
				// cancel, zero still shows as "0 files copied".
				if (result.CopiedFilesCount == 1)
				{
					sb.Append("1 file copied");
				}
				else if (!result.IsCanceled || result.CopiedFilesCount != 0)
				{
					sb.AppendFormat("{0} files copied", result.CopiedFilesCount);
				}

				int failed = result.FailedFiles.Count;
				if (failed == 1)
				{
					sb.Append(" ");
					sb.Append("1 file failed");
				}
				else if (failed > 0)
				{
					sb.Append(" ");
					sb.AppendFormat("{0} files failed", result.FailedFiles.Count);
				}
			}

			return sb.ToString();
		}
	}
}
