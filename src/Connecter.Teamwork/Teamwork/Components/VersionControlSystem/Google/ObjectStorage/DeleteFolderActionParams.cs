/*
 * Holds the folder path whose objects DeleteFolderAction lists and deletes, fixed at construction.
 */
namespace Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage
{
	class DeleteFolderActionParams
	{
		public Connecter.WebDirectoryPath FolderPath { get; private set; }

		public DeleteFolderActionParams(Connecter.WebDirectoryPath folderPath)
		{
			FolderPath = folderPath;
		}
	}
}
