/*
 * Input for CopyExternalFilesAction: the files to copy, the one directory they all go to, and the
 * option that decides how the copied files' asset paths are rewritten. Only the constructor sets
 * these values.
 */
using System.Collections.Generic;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal sealed class CopyExternalFilesActionParams 
	{
		public CopyExternalFilesActionParams (IEnumerable<ExternalFileViewModel>files, DirectoryPath destinationDirectoryPath, CopyExternalFilesOptions options)
		{
			Files = files;
			DestinationDirectoryPath = destinationDirectoryPath;
			Options = options;
		}

		public DirectoryPath DestinationDirectoryPath { get; private set; }
		public IEnumerable<ExternalFileViewModel> Files { get; private set; }
		public CopyExternalFilesOptions Options { get; private set; }
	}
}
