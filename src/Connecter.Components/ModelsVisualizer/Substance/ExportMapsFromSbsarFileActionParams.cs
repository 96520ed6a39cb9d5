/*
 * Carries the inputs for ExportMapsFromSbsarFileAction: the source .sbsar file and an optional
 * starting destination directory. Both are set once, in the constructor.
 */
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer.Substance
{
	internal class ExportMapsFromSbsarFileActionParams
	{
		public FilePath FilePath { get; private set; }

		public DirectoryPath InitialDestDirectoryPath { get; private set; }

		public ExportMapsFromSbsarFileActionParams(FilePath filePath, DirectoryPath initialDestDirectoryPath)
		{
			this.FilePath = filePath;
			this.InitialDestDirectoryPath = initialDestDirectoryPath;
		}
	}
}
