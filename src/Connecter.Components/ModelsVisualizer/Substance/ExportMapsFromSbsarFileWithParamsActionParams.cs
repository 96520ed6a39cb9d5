/*
 * Holds the values ExportMapsFromSbsarFileWithParamsAction works on: the archive to read, the
 * parameters applied after the dialog and the dialog's starting folder.
 */
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer.Substance
{
	/// <summary>
	/// The argument values used by ExportMapsFromSbsarFileWithParamsAction.
	/// </summary>
	internal class ExportMapsFromSbsarFileWithParamsActionParams
	{
		public FilePath FilePath { get; private set; }
		public IParameterSet Parameters { get; private set; }
		/// <summary>
		/// When this is null or empty, the action starts the dialog in the archive's folder.
		/// </summary>
		public DirectoryPath InitialDestDirectoryPath { get; private set; }

		public ExportMapsFromSbsarFileWithParamsActionParams( FilePath filePath, IParameterSet parameters, DirectoryPath initialDestDirectoryPath )
		{
			FilePath = filePath;
			Parameters = parameters;
			InitialDestDirectoryPath = initialDestDirectoryPath;
		}
	}
}
