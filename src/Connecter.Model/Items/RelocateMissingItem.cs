/*
 * Offers a context-menu command that points one item whose file is missing on disk at a file the
 * user picks. It checks permission, opens a file browser in the item's old directory, and gets
 * path info for the chosen file. The file must have the same extension, be contained and exist on
 * disk. If it is already catalogued, the user is asked to merge; otherwise the item is relocated.
 * Any exception from path lookup, validation, relocation or merge is logged and reported to the
 * user.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

using Connecter.Common;
using Connecter.IO;
using Connecter.Services;
using Connecter.Model.BusinessObjects;

using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
	/// <summary>
	/// Shared policy yields a single instance, so these readonly service references serve every
	/// invocation of the command.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IItemsContextMenuCommand))]
	class RelocateMissingItem : ItemsContextMenuCommandBase
	{
		private readonly IItemsManager mItemsManager;
		private readonly IMessageDialog mMessageDialog;
		private readonly IFileBrowserDialog mFileBrowserDialog;
		private readonly IPermissionsManager mPermissionsManager;
		#region Constructors

		[ImportingConstructor]
		public RelocateMissingItem(IItemsManager itemsManager,
										IMessageDialog messageDialog,
										IItemPreviewsManager previewsManager,
										IFileBrowserDialog fileBrowserDialog,
										IPermissionsManager permissionsManager)
		{
			mItemsManager       = itemsManager;
			mMessageDialog      = messageDialog;
			mFileBrowserDialog  = fileBrowserDialog;
			mPermissionsManager = permissionsManager;
		}

		#endregion

		#region ICommand

		public override string ID
		{
			get { return "RelocateMissingItem"; }
		}

		public override double OrderingPriority
		{
			get { return ItemsContextMenuCommandsOrdering.RelocateMissingItem; }
		}

		public override ItemsContextMenuCommandType CommandType
		{
			get { return ItemsContextMenuCommandType.LocateAsset; }
		}

		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			// The selection must hold exactly one item, and it is ctx.Target that is checked for
			// the missing file; for example, two selected items give NotAvailable even if both
			// files are missing.
			if(ctx.SelectedItems.Count==1 && ctx.Target.Item.IsFileMissingInFS)
				return CommandStatus.Enabled("Relocate Missing File");
			
			return CommandStatus.NotAvailable;
		}

		#endregion

		#region Internal Commands
		protected async override void OnExecute(ItemsContextMenuCommandContext ctx)
		{
			#region Permissions

			

			// Permission is checked before any dialog opens, so a user without RelocateItem sees
			// only the error and never the file browser.
			if(!mPermissionsManager.HasPermissionsFor(ItemPermissions.RelocateItem))
			{
				mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
				return;
			}

			#region Find New File Location
			
			IBaseItem item = ctx.Target.Item;
			
			var options = new FileBrowserDialogOptions("Select file");
			// Browsing starts in the item's recorded directory, where a moved or renamed file is
			// likely to be.
			options.InitialDirectory = item.DirectoryPath;
			
			FileBrowserDialogResult result = await mFileBrowserDialog.ShowDialogAsync(options).ConfigureAwait(false);
				
			// Any choice other than Ok ends the command without a message.
			if(result.UserChoice!=DialogUserChoice.Ok) return;

			#endregion
			
			// Only the lookup, validation and relocation are inside this try; the permission check
			// and file browser above it are not.
			try
			{
				await RelocateItemAsync(item, result.FilePath).ConfigureAwait(false);
			}
			catch(Exception e)
			{
				Log.Error(e, "Could not relocate this file :/");
				mMessageDialog.ShowErrorAsync(e, "Could not relocate this file :/");
			}
			
			#endregion

			
		}
		#endregion

		#region Helpers

		async Task RelocateItemAsync(IBaseItem item, FilePath newPath)
		{
			ItemPathInfo newPathInfo = await mItemsManager.GetItemPathInfoAsync(newPath);

			//does validation and informs user in case of a problem
			bool performRelocation = await PerformValidationsAndNotifyUserAsync(item, newPathInfo).ConfigureAwait(false);
			
			// The validation step has already shown its own message, so the command just stops.
			if(!performRelocation) return;

			//looks ok, proceed
			if(newPathInfo.IsCatalogued)
			{
				await MergeItemsAsync(item, newPath).ConfigureAwait(false);
			}
			else {
				await mItemsManager.RelocateItemAsync(item, newPath).ConfigureAwait(false);
			}
		}
		
		/// <summary>
		/// Checks run in a fixed order and stop at the first failure, so only one message is shown;
		/// a file with another extension that is also outside shows only the extension message.
		/// </summary>
		async Task<bool> PerformValidationsAndNotifyUserAsync(IBaseItem item, ItemPathInfo newPathInfo)
		{
			if(item.FilePath.FileExtension!=newPathInfo.FilePath.FileExtension)
            {
				await mMessageDialog.ShowErrorAsync("Cannot relocate this file. Target file has different extension").ConfigureAwait(false);	
                return false;
            }

            if(!newPathInfo.IsContained)
            {
            	await mMessageDialog.ShowErrorAsync("Cannot relocate this file to a file outside Connecter").ConfigureAwait(false);
                return false;
            }

            if(!newPathInfo.ExistsInFS)
            {
				await mMessageDialog.ShowErrorAsync("Cannot relocate this file to a missing file").ConfigureAwait(false);
                return false;
            }

            return true;
		}
		
		async Task MergeItemsAsync(IBaseItem item, FilePath newPath)
		{
			// Only Yes merges; No and Cancel both leave the item unchanged.
			MessageDialogResult userChoice = await mMessageDialog.ShowQuestionAsync("This file is already catalogued. Merge files?", "Yes", "No", false, "Cancel").ConfigureAwait(false);

			if(userChoice==MessageDialogResult.Yes)
			{
				await mItemsManager.MergeItemsAsync(item, newPath).ConfigureAwait(false);
			}
		}

		#endregion
	}
}
