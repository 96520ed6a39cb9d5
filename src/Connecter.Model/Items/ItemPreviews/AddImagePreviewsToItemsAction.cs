/*
 * Adds image files as linked custom previews to a set of items, as an undoable action.
 * ExecuteAsync decides whether the new previews are hidden, either from settings or by asking the
 * user. It then adds the previews to each item on its own background task, waits for all of them,
 * and reports failures in one error dialog. Finally it records undo data from the results.
 * UndoAsync uses that data to delete the added previews by file path, and RedoAsync runs the same
 * add path again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

using sybelio.Diagnostics;

namespace Connecter.Model.Items.ItemPreviews
{
	internal class AddImagePreviewsToItemsAction : IUndoAction
	{
		private readonly IItemsManager          mItemsManager;
		private readonly IMessageDialog         mMessageDialog;
		private readonly IItemTypeSystem        mItemTypeSystem;
		private readonly IMultiButtonDialog     mMultiButtonDialog;
		private readonly IItemPreviewsManager   mPreviewsManager;
		private readonly AddPreviewsSettingManager  mSettings;
		private readonly AddImagePreviewsToItemsParams mParams;

		/// <summary>
		/// Set only by ExecuteAsync from the add results and read by UndoAsync, so an undo relies
		/// on a prior execute.
		/// </summary>
		private UndoAddImagePreviewsActionData mUndoData;

		
		public UndoActionInfo ActionInfo { get; private set; }

		public AddImagePreviewsToItemsAction(IItemsManager itemsManager, IMessageDialog messageDialog, IItemTypeSystem itemTypeSystem, IMultiButtonDialog multiButtonDialog, IItemPreviewsManager itemPreviewsManager, AddPreviewsSettingManager settings, AddImagePreviewsToItemsParams prms)
		{
			ActionInfo            = new UndoActionInfo("Add previews");
			mItemsManager         = itemsManager;
			mMessageDialog        = messageDialog;
			mItemTypeSystem       = itemTypeSystem;
			mMultiButtonDialog    = multiButtonDialog;
			mPreviewsManager      = itemPreviewsManager;
			mSettings             = settings;
			mParams               = prms;
		}

		public async Task<AddImagePreviewsToItemsAppServiceResult> ExecuteAsync()
		{
			var result = await AddImagePreviewsAsync().ConfigureAwait(false);

			mUndoData = UndoAddImagePreviewsActionData.FromResults(result.AddImagePreviewsResults);

			return result;
		}

		async Task IUndoAction.UndoAsync()
		{
			// Each item is undone in turn. UndoAddPreviewsForItemAsync logs its own errors, so one
			// failing item does not stop the rest.
			foreach(var undoItem in mUndoData.UndoActionItems)
				await UndoAddPreviewsForItemAsync(undoItem).ConfigureAwait(false);
		}

		async Task IUndoAction.RedoAsync()
		{
			await AddImagePreviewsAsync().ConfigureAwait(false); 
		}

		private async Task UndoAddPreviewsForItemAsync(UndoAddImagePreviewsActionItem undoItem)
		{
			try
			{
				var item = await mItemsManager.GetItemByIDAsync(undoItem.ItemID).ConfigureAwait(false);
				// The item may have been removed since the add, which leaves nothing to undo.
				if(item == null)
					return;

				// Custom previews must be loaded first, or GetImagePreviews would not include the
				// ones to delete.
				if(!item.PreviewsState.HasFlag(ItemPreviewsState.CustomPreviewsLoaded))
					await mPreviewsManager.LoadItemPreviewsAsync(item, NativePreviewLoadOptions.DoNotInitialize, System.Threading.CancellationToken.None).ConfigureAwait(false);

				// Previews are matched only by file path against the paths recorded at execute
				// time, and only custom previews are considered.
				var previewsToDelete = (from p in item.GetImagePreviews().OfType<ICustomImagePreview>() where undoItem.PreviewFilePaths.Contains(p.FilePath) select p).ToArray();
				if(previewsToDelete.Any())
					await mPreviewsManager.DeleteCustomImagePreviewsAsync(item, previewsToDelete).ConfigureAwait(false);
			}
			catch(Exception e)
			{
				Log.Error(e, "Error while undoing add image previews {0}", undoItem);
			}
		}

		private async Task<AddImagePreviewsToItemsAppServiceResult> AddImagePreviewsAsync()
		{
			var hidePreviews = await ShouldHidePreviewsAsync().ConfigureAwait(false);

			var results = await AddPreviewsToItemsAsync(hidePreviews).ConfigureAwait(false);

			await ShowErrorsToTheUserIfAnyAsync(results).ConfigureAwait(false);

			return new AddImagePreviewsToItemsAppServiceResult(results);
		}

		private async Task<bool> ShouldHidePreviewsAsync()
		{
			bool hidePreviews = mSettings.AutoHidePreviews;

			// Asks only when auto-hide is off, the question dialog is enabled and the auto-hide
			// setting has not changed. For example, AutoHidePreviews false, ShowQuestionDialog
			// true and HasAutoHidePreviewsChanged false shows the dialog.
			if(!mSettings.AutoHidePreviews && mSettings.ShowQuestionDialog && !mSettings.HasAutoHidePreviewsChanged)
				hidePreviews = await AskUserToHidePreviewsAsync().ConfigureAwait(false);

			return hidePreviews;
		}

		private async Task<IEnumerable<AddImagePreviewsAppServiceResult>> AddPreviewsToItemsAsync(bool hidePreviews)
		{
			var tasks = new List<Task<AddImagePreviewsAppServiceResult>>();
			foreach(var item in mParams.Items)
			{
				// Items whose type does not support their extension are skipped, so they produce
				// no result and no undo entry.
				if(!mItemTypeSystem.GetItemType(item).SupportsPreviews(item.Extension))
					continue;

				var task = AddPreviewsToItemAsync_NoThrow(item, mParams.ImagePaths, hidePreviews, mParams.Position);

				tasks.Add(task);
			}

			// Each task catches its own exceptions, so reading Result afterwards does not throw
			// for add failures. The results keep the order of the supported items.
			await Task.WhenAll(tasks).ConfigureAwait(false);

			return tasks.Select(t => t.Result).ToArray();
		}
				
		private Task<AddImagePreviewsAppServiceResult> AddPreviewsToItemAsync_NoThrow(IBaseItem item, IEnumerable<FilePath> images, bool hidePreviews, CustomPreviewInsertPosition position)
		{
			// Task.Run lets the items be processed concurrently on the thread pool.
			return Task.Run(async () =>
			{
				AddImagePreviewsResult result = null;
				try
				{
					result = await mPreviewsManager.AddCustomImagePreviewsAsync(item, images, ImageStorageMode.LinkOnly, hidePreviews, position).ConfigureAwait(false);
				}
				catch(Exception e)
				{
					Log.Error(e, "Error while adding previews to item");
					// The exception becomes a Failed result, so the other items' tasks and the
					// error summary still go ahead.
					return AddImagePreviewsAppServiceResult.Failed(e);
				}

				return AddImagePreviewsAppServiceResult.Successful(result);
			});
		}

		private async Task ShowErrorsToTheUserIfAnyAsync(IEnumerable<AddImagePreviewsAppServiceResult> results)
		{
			if(results.Any(t => t.IsFaulted))
			{
				var failedResults = results.Where(t => t.IsFaulted).ToArray();
				// Compares against all input items, including skipped ones. With 3 items, 1
				// unsupported and 2 faulted, the count is 2 against 3, so the "some files failed"
				// message is shown.
				if(failedResults.Length == mParams.Items.Count())
					await mMessageDialog.ShowErrorAsync("Could not add previews.\nSomething went very wrong ...").ConfigureAwait(false);
				else
					await mMessageDialog.ShowErrorAsync("Adding previews to some files failed").ConfigureAwait(false);
			}
			else if(results.Any(t => t.AddImagePreviewsResult.FailedPreviews.Any()))
			{
				// Reached only when no result is faulted. Failed previews from all items are
				// merged into one message.
				var failedPreviews = results.SelectMany(t => t.AddImagePreviewsResult.FailedPreviews).ToArray();

				var message = failedPreviews.BuildErrorMessage(mParams.ImagePaths, FailedPreviewResultErrorMessageOptions.None);
				if(message.IsNotNullOrEmpty())
					await mMessageDialog.ShowErrorAsync(message).ConfigureAwait(false);
			}
		}

		private async Task<bool> AskUserToHidePreviewsAsync()
		{
			// If no button callback runs, the answer stays No.
			var dialogResult = MessageDialogResult.No;

			var options              = new MultiButtonDialogOptions();
			options.Caption           = "Hide previews?";
			options.CloseOnButtonClick = true;

			// The "Always" and "Never" buttons also store the choice and turn off
			// ShowQuestionDialog, so later runs skip this dialog.
			options.SetButtons(new IButtonInfo[]
			{
				new ButtonInfo("Yes"                       , () => dialogResult = MessageDialogResult.Yes),
				new ButtonInfo("No"                        , () => dialogResult = MessageDialogResult.No),
				new ButtonInfo("Always, don't show again"  , () => { dialogResult = MessageDialogResult.Yes ; mSettings.AutoHidePreviews = true  ; mSettings.ShowQuestionDialog = false; }),
				new ButtonInfo("Never, don't show again"   , () => { dialogResult = MessageDialogResult.No  ; mSettings.AutoHidePreviews = false ; mSettings.ShowQuestionDialog = false; })
			});

			// dialogResult is set by the button callbacks, so it is read only after the dialog
			// finishes.
			await mMultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);

			return dialogResult == MessageDialogResult.Yes;
		}
	}
}
