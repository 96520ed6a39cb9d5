/*
 * Offers to delete the custom previews of the selected items, together with their files. GetStatus
 * hides the command unless at least one selected item has custom previews, and it picks a singular
 * or plural label. OnExecute hands the current selection to the image previews service, with a
 * question dialog and the option to delete preview files, and logs any failure.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items {
	[Export(typeof(IItemsContextMenuCommand))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class RemovePreviewsAndDeleteFiles : ItemsContextMenuCommandBase {

		public override string ID { get { return "RemovePreviewsAndDeleteFiles"; } }

		public override double OrderingPriority { get { return ItemsContextMenuCommandsOrdering.RemoveCustomPreviewsAndDeleteFiles; } }
		public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.WindowsOperations; } }

		readonly ICurrentStateService mCurrentStateService;
		readonly IImagePreviewsApplicationService mImagePreviewsApplicationService;

		[ImportingConstructor]
		public RemovePreviewsAndDeleteFiles(ICurrentStateService currentStateService, IImagePreviewsApplicationService imagePreviewsApplicationService) {
			mImagePreviewsApplicationService = imagePreviewsApplicationService;
			mCurrentStateService = currentStateService;
		}



		public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx) {
			if (!ctx.SelectedItems.Any(s => s.Result.CustomPreviewsCount > 0)) {
				return CommandStatus.NotAvailable;
			}

			// The singular label applies only to exactly one selected item with exactly one
			// preview. For example, one item with 3 previews, or two items, gets "Delete Custom
			// Previews".
			if (ctx.SelectedItems.Count() > 1) {
				return new CommandStatus("Delete Custom Previews", CommandAvailability.Enabled);
			} else if (ctx.SelectedItems.First().Result.CustomPreviewsCount == 1) {
				return new CommandStatus("Delete Custom Preview", CommandAvailability.Enabled);
			} else {
				return new CommandStatus("Delete Custom Previews", CommandAvailability.Enabled);
			}
		}

		protected async override void OnExecute(ItemsContextMenuCommandContext ctx) {
			try {
				// The items come from the current state service's selection, not from ctx.
				var selectedItems = mCurrentStateService.ItemsSelection.GetSelectedItems();
				var param = new RemoveAllImagePreviewsFromItemsParams(selectedItems) {
					DialogType = Services.MessageDialogType.Question,
					Message = "Remove previews?\n\nThis will delete all files from the file system",
					Options = RemovePreviewsFromItemOptions.DeletePreviewFiles
				};
				// Because the method is async void, the catch below is where failures from this
				// await are handled: they are logged and not rethrown.
				await mImagePreviewsApplicationService.RemoveAllImagePreivewsFromItemsAsync(param).ConfigureAwait(false);
			} catch (Exception e) {
				sybelio.Diagnostics.Log.Error(e, "Error while removing previews");
			}
		}
	}
}
