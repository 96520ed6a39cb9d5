/*
 * Result of generating Revit previews for a folder, adding the paths of the produced previews to
 * RevitActionResult. Because the constructor is private, instances come only from the shared
 * static results or the Failed and Successful factories. Every result other than Successful has an
 * empty PreviewPaths sequence and a RevitActionError message.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;


namespace Connecter.Model
{
	public class GenerateRevitPreviewsInFolderResult : RevitActionResult
	{
		public static readonly GenerateRevitPreviewsInFolderResult ServiceNotAvailable = new GenerateRevitPreviewsInFolderResult(Enumerable.Empty<FilePath>(), new RevitActionError("To setup Revit dedicated instance go to Integrations > Dedicated Revit"), RevitFileActionStatus.ServiceNotAvailable);
		public static readonly GenerateRevitPreviewsInFolderResult FileContentNotAvailableOnDisk = new GenerateRevitPreviewsInFolderResult(Enumerable.Empty<FilePath>(), new RevitActionError("The content of the asset is not available on disk"), RevitFileActionStatus.FileContentNotAvailableOnDisk);

		/// <summary>
		/// Wraps the message in a RevitActionError and sets the Failed status, so HasFailed is
		/// true.
		/// </summary>
		public static GenerateRevitPreviewsInFolderResult Failed(string errorMessage) { return Failed(new RevitActionError(errorMessage)); }

		public static GenerateRevitPreviewsInFolderResult Failed(RevitActionError error) { return new GenerateRevitPreviewsInFolderResult(Enumerable.Empty<FilePath>(), error, RevitFileActionStatus.Failed); }

		public static GenerateRevitPreviewsInFolderResult Successful(IEnumerable<FilePath> previewPaths)
		{
			// The sequence is stored as given, with a null Error.
			return new GenerateRevitPreviewsInFolderResult(previewPaths, null, RevitFileActionStatus.Successful);
		}

		public IEnumerable<FilePath> PreviewPaths { get; private set; }

		private GenerateRevitPreviewsInFolderResult(IEnumerable<FilePath> previwPaths, RevitActionError error, RevitFileActionStatus actionStatus)
			:base(error, actionStatus)
		{
			PreviewPaths = previwPaths;
		}
	}
}
