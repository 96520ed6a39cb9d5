/*
 * Holds the inputs of one copy action: the files, the destination directory and the option that
 * decides how copied files are retargeted.
 */
using System.Collections.Generic;
using Connecter;
using Connecter.IO;

namespace Connecter.ViewModels.ExternalFiles
{

	internal sealed class CopyExternalFilesActionParams
	{
		public CopyExternalFilesActionParams(IEnumerable<ExternalFileViewModel> files, DirectoryPath destinationDirectoryPath, 
			CopyExternalFilesOptions options)
		{
			// Stored as given; CopyFilesAsync enumerates it once, when the action runs.
			Files = files;
			DestinationDirectoryPath = destinationDirectoryPath;
			Options = options;
		}

		public IEnumerable<ExternalFileViewModel> Files { get; private set; }
		public DirectoryPath DestinationDirectoryPath { get; private set; }
		public CopyExternalFilesOptions Options { get; private set; }
	}

}
