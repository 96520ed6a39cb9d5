/*
 * Holds a file's status, its directory's status and whether the set-new-file-path button is
 * visible, all set once in the constructor and read-only afterwards.
 */
using System.Windows;

namespace Connecter.ViewModels.ManageExternalFiles
{
	internal sealed class ExternalFileViewModelStatusData
	{
		public readonly ExternalFileStatus FileStatus;
		public readonly ExternalFileDirectoryStatus DirectoryStatus;
		public readonly bool IsSetNewFilePathButtonVisible;

		public ExternalFileViewModelStatusData (ExternalFileStatus fileStatus, ExternalFileDirectoryStatus directoryStatus, bool isSetNewFilePathButtonVisible)
		{
			FileStatus = fileStatus;
			DirectoryStatus = directoryStatus;
			IsSetNewFilePathButtonVisible = isSetNewFilePathButtonVisible;
		}
	}
}
