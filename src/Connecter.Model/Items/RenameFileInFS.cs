/*
 * Renames the file behind a single item on disk through the items manager. OnExecute runs in a
 * fixed order: it checks permissions, asks for a new name, validates it, resolves any clash with a
 * numbered free name that the user must confirm, and then renames. A failure at any step ends the
 * command early. Errors thrown by the rename are reported in a message dialog.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.IO;
using System;
using System.ComponentModel.Composition;

namespace Connecter.Model.Items
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IItemsContextMenuCommand))]
	class RenameFileInFS : ItemsContextMenuCommandBase
	{
		private readonly IFileSystem mFileSystem;
		private readonly IItemsManager mItemsManager;
		private readonly IMessageDialog mMessageDialog;
		private readonly IPermissionsManager mPermissionsManager;
		private readonly ITextInputDialog mTextInputDialog;	
		
		public override string ID => "RenameFile";

		public override double OrderingPriority => ItemsContextMenuCommandsOrdering.RenameFileInFS;

		public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.WindowsOperations;

		[ImportingConstructor]
		public RenameFileInFS(IFileSystem fileSystem, IItemsManager itemsManager, IMessageDialog messageDialog, IPermissionsManager permissionsManager, ITextInputDialog textInputDialog) :
			base(CommandShortcuts.Rename)
		{
			mFileSystem = fileSystem;
			mItemsManager = itemsManager;
			mMessageDialog = messageDialog;
			mTextInputDialog = textInputDialog;
			mPermissionsManager = permissionsManager;
		}

		/// <summary>
		/// Offered only for a single selected item whose file exists on disk; selecting two or more
		/// items disables it.
		/// </summary>
		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			if (ctx.SelectedItems.Count > 1 || ctx.Target.Item.IsFileMissingInFS)
			{
				return CommandStatus.NotAvailable;
			}

			return CommandStatus.Enabled("Rename");
		}
 
		async protected override void OnExecute(ItemsContextMenuCommandContext ctx)
		{
			if (!VerityHasPermissions())
			{
				return;
			}

			// The rename acts on the context's target item, not on the selection list.
			var item = ctx.Target.Item;

			FileName fileNameFromUser = AskUserForNewFileNameForItem(item);
			if (!ValidateFileNameFromUser(item, fileNameFromUser))
			{
				return;
			}

			FileName nextAvailableFileName = TryGetNextAvailableFileNameInFS(item,fileNameFromUser);
			// An empty name means the user answered No or Cancel to the clash question.
			if (nextAvailableFileName.IsNullOrEmpty())
			{
				return;
			}

			// Exceptions from the rename are shown to the user rather than rethrown.
			try
			{
				await mItemsManager.RenameItemInFSAsync(item, nextAvailableFileName).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				mMessageDialog.ShowErrorAsync(ex, "Could not rename file.\nSomething went very wrong ...");
			}
		}

		/// <summary>
		/// Shows the error message itself when permission is missing, so the caller only needs to
		/// return.
		/// </summary>
		private bool VerityHasPermissions()
		{
			if (!mPermissionsManager.HasPermissionsFor(ItemPermissions.RenameItemInFS))
			{
				mMessageDialog.ShowError("You don't have permissions to perform this action");
				return false;
			}
			return true;
		}

		private bool ValidateFileNameFromUser(IBaseItem item, FileName fileNameFromUser)
		{
			// An empty name (a cancelled dialog) or an unchanged name ends the command silently.
			// string.Equals compares ordinally and case-sensitively, so "Report.txt" to
			// "report.txt" counts as a change.
			if (fileNameFromUser.IsNullOrEmpty() || string.Equals(item.FileName.Value, fileNameFromUser.Value))
			{
				return false;
			}

			// A name with an empty part before its extension is rejected with an error message.
			if (fileNameFromUser.NameWithoutExtension.IsNullOrEmpty())
			{
				mMessageDialog.ShowErrorAsync("You must type a file name");
				return false;
			}

			return true;
		}

		private FileName AskUserForNewFileNameForItem(IBaseItem item)
		{
			// Only the part before the extension is preselected, so typing replaces that part and
			// keeps the extension; for "report.pdf", the first 6 characters are selected.
			TextInputDialogOptions options = new TextInputDialogOptions("Please enter new file name:")
			{
				InitialText = item.FileName.Value,
				TextSelection = new TextSelectionRange(0, item.FileName.NameWithoutExtension.Length),
				InputValidator = TextValidators.FileSystemItemNameTextValidator
			};

			var dialogResult = mTextInputDialog.ShowDialog(options);
			// Cancel returns FileName.Empty, which validation treats as nothing to do.
			if (dialogResult.UserChoice == DialogUserChoice.Cancel)
			{
				return FileName.Empty;
			}

			return dialogResult.Text.ToFileName();
		}

		private FileName TryGetNextAvailableFileNameInFS(IBaseItem item, FileName fileName)
		{
			if (item.FileName == fileName)
			{
				// nothing to do, the user typed the current file name ...
				return fileName;
			}

			// If the requested name is free in the item's directory, it is used without asking the
			// user.
			var file = item.DirectoryPath.GetFilePath(fileName);
			if (!mFileSystem.FileExists(file.FullPath))
			{
				return file.FileName;
			}

			// Tries the counters 1, 2, 3 and so on in turn, appending each in parentheses through
			// AppendToName, until FileExists reports the candidate as free.
			int counter = 0;
			do
			{
				counter++;
				file = item.DirectoryPath.GetFilePath(fileName.AppendToName("({0})", counter.ToString()));
			} while (mFileSystem.FileExists(file.FullPath));

			// Only Yes keeps the suggested free name; No and Cancel abort.
			var result = mMessageDialog.ShowQuestion(QuestionMessages.FileAlreadyExistsRename(item.FileName, file.FileName), "Yes", "No", false, "Cancel");

			if (result != MessageDialogResult.Yes)
			{
				return FileName.Empty;
			}

			return file.FileName;
		}
	}
}
