/*
 * Offers a context-menu command that removes user-added files from the currently selected web
 * product. Status and execution apply the same filter, a non-null WebProductFile marked
 * IsUserAdded, so other selected items are ignored. After the user confirms, removal starts
 * asynchronously, and any failure is logged and reported with singular or plural wording.
 */
using System.Linq;
using System.ComponentModel.Composition;

using Connecter.Common;
using Connecter.Model;
using Connecter.Services;
using Connecter.Model.BusinessObjects.WebProducts;

using sybelio;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
	[Export(typeof(IItemsContextMenuCommand))]
	[PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
	class RemoveFileFromWebProduct : ItemsContextMenuCommandBase
	{			
		private readonly ICurrentStateService mCurrentStateService;
		private readonly Web.IDCWebProductsManager mDCWebProductsManager;
		private readonly IMessageDialog mMessageDialog;
		
		#region Constructors
		[ImportingConstructor]
		public RemoveFileFromWebProduct(Web.IDCWebProductsManager webProductsManager,
												ICurrentStateService currentStateService,
												IMessageDialog messageDialog)
		{
			mDCWebProductsManager = webProductsManager;
			mCurrentStateService  = currentStateService;
			mMessageDialog        = messageDialog;
		}
		#endregion

		#region ICommand
		public override string ID
		{
			get { return "RemoveFileFromWebProduct"; }
		}

		public override double OrderingPriority
		{
			get { return ItemsContextMenuCommandsOrdering.RemoveFileFromWebProduct; }
		}	

		public override ItemsContextMenuCommandType CommandType
		{
			get { return ItemsContextMenuCommandType.ExternalOperations; }
		}	
		
		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			CommandAvailability availability = CommandAvailability.NotAvailable;
			
			// Enabled when a web product is selected and at least one selected item qualifies; the
			// label is returned either way.
			if(mCurrentStateService.SelectedWebProduct != null &&
				ctx.SelectedItems.Any(r => r.WebProductFile != null && r.WebProductFile.IsUserAdded))
			{
				availability = CommandAvailability.Enabled;
			}
			
			return new CommandStatus("Remove from Product", availability);
		}
			
		protected override void OnExecute(ItemsContextMenuCommandContext ctx)
		{	
			// With three selected items of which one is user-added, the array holds one file and
			// the singular texts are used.
			var webProductFiles = ctx.SelectedItems.Where(i => i.WebProductFile != null && i.WebProductFile.IsUserAdded) 
												.Select(i=> i.WebProductFile).ToArray();

			int webProductFilesCount = webProductFiles.Length;
			// Guards against an empty result, since the selection may hold no qualifying files
			// when execution starts.
			if(webProductFilesCount==0) return;
			
			string dialogText = webProductFilesCount==1? "Remove this file from the product?": "Remove files from the product?";
			
			MessageDialogResult userResult = mMessageDialog.ShowQuestion(dialogText, "Remove", "Don't remove", false, "Cancel");
			// Only Yes proceeds; "Don't remove" and Cancel do nothing.
			if(userResult==MessageDialogResult.Yes)
			{
				// The removal is not awaited, so OnExecute returns at once and failures reach only
				// the OnError handler.
				mDCWebProductsManager.RemoveUserFilesFromProductAsync(webProductFiles).CaptureContext().OnError(ex=>{
					Log.Error(ex, "exception while trying to remove user added files from product");

					string errorText = webProductFilesCount==1? "Could not remove this file :/": "Could not remove files :/";
					
					mMessageDialog.ShowError(errorText, "OK");
				});
			}
		}
		#endregion
	}
}
