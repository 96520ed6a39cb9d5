/*
 * Builds the text and button captions of a confirmation dialog for deleting one or more folders
 * from disk. The constructor stores the recycle-bin choice, whether any folder holds catalogued
 * items, and the paths. Build then sets default captions and picks the single-folder or
 * multi-folder wording, and those helpers may overwrite YesButtonCaption. The three properties
 * stay null until Build runs, so read them only after calling it.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter
{
	public class DeleteRepositoriesFromFSMessageBuilder
	{
		/// <summary>
		/// When true, the wording offers the recycle bin, but only for local paths; network paths
		/// are described as a permanent delete.
		/// </summary>
		private readonly bool mMoveToRecycleBin;
		private readonly bool mHasFoldersWithCataloguedItems;
		private readonly IEnumerable<DirectoryPath> mRepositoryPaths;

		public string MessageText { get; private set; }

		public string YesButtonCaption { get; private set; }

		public string NoButtonCaption { get; private set; }

		public DeleteRepositoriesFromFSMessageBuilder(bool moveToRecyleBin, bool hasFoldersWithCataloguedItems, IEnumerable<DirectoryPath> repositoriePaths)
		{
			mMoveToRecycleBin = moveToRecyleBin;
			mHasFoldersWithCataloguedItems = hasFoldersWithCataloguedItems;
			mRepositoryPaths = repositoriePaths;
		}

		public void Build()
		{
			// Defaults are set first because the helpers below replace YesButtonCaption in the
			// recycle-bin cases; with catalogued items the refusal button reads Cancel rather than
			// No.
			YesButtonCaption = DialogCaptions.Delete;
			NoButtonCaption = mHasFoldersWithCataloguedItems ? DialogCaptions.Cancel : DialogCaptions.No;
			// Exactly one path gets the singular wording; zero paths fall through to the plural
			// branch and are reported as "0 folders".
			if (mRepositoryPaths.Count() == 1) {
				var path = mRepositoryPaths.First();
				MessageText = GetDialogMessagesForSingleRepository(path);
			}
			else {
				MessageText = GetDialogMessagesForMultipleRepositories();
			}
		}

		private string GetDialogMessagesForSingleRepository(DirectoryPath repositoryPath)
		{
			var messageString = string.Empty;
			// A single network folder with the recycle bin requested still gets the
			// permanent-delete text, and the Yes caption stays Delete.
			if (mMoveToRecycleBin && !repositoryPath.IsNetworkPath) {
				messageString = "Are you sure you want to send this folder to the recycle bin?";
				YesButtonCaption = DialogCaptions.SendToRecycleBin;
			}
			else {
				messageString = "Are you sure you want to permanently delete this folder\nand its content from the hard drive?\n\nThere's NO undo!";
			}
			if (mHasFoldersWithCataloguedItems)
				messageString += "\n\nThis folder cotnains files with catalogued data (tags, description, previews etc.)\n\nThis data will be lost";

			return messageString;
		}

		private string GetDialogMessagesForMultipleRepositories()
		{
			var messageString = string.Empty;
			// Example: three paths, one on the network, recycle bin on: the count is 1, so both
			// flags are true and the mixed warning with "OK, Proceed" is chosen. If every path is
			// on the network, containsLocalLocations is false and the permanent-delete text is
			// used.
			var networkRepositoriesCount = mRepositoryPaths.Count(r => r.IsNetworkPath);
			var containsNetworkLocations = networkRepositoriesCount > 0;
			var containsLocalLocations = networkRepositoriesCount != mRepositoryPaths.Count();
			if (mMoveToRecycleBin && containsNetworkLocations && containsLocalLocations) {
				messageString = "There are folders from network and local locations.\n\nFolders from network locations cannot be sent to the recycle bin\n\nand will be deleted permanently. There's NO undo!";
				YesButtonCaption = DialogCaptions.OkProceed;
			}
			else if (mMoveToRecycleBin && containsLocalLocations) {
				messageString = string.Format("Are you sure you want to send these {0} folders to the recycle bin?", mRepositoryPaths.Count());
				YesButtonCaption = DialogCaptions.SendToRecycleBin;
			}
			else {
				messageString = string.Format("Are you sure you want to permanently delete these {0} folders and their content from the hard drive? There's NO undo!", mRepositoryPaths.Count());
			}

			if (mHasFoldersWithCataloguedItems) {
				messageString += "\n\nSome folders contain files with catalogued data (tags, description, previews etc.)\n\nThis data will be lost";
			}

			return messageString;
		}

	}
}
