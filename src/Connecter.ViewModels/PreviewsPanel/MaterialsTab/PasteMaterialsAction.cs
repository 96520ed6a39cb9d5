/*
 * Pastes materials that were cut or copied into the shared data buffer under one key into the
 * asset the materials tab currently shows. Execute reads the buffered entry and sends it to either
 * a copy or a move. Both paths first look for name clashes with materials already in the tab and
 * ask the user whether to go on. They then call the tab's material files manager and report the
 * outcome through its popup notification queue. Errors are logged and shown as a failure
 * notification or an error dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.PreviewsPanel.MaterialsTab
{
	internal class PasteMaterialsAction
	{
		/// <summary>
		/// This tab supplies the paste target (its current asset) along with the dialog, file
		/// manager, material list and notification queue that the paste steps use.
		/// </summary>
		private readonly MaterialsTabViewModel mMaterialsTabViewModel;

		public PasteMaterialsAction(MaterialsTabViewModel materialsTabViewModel)
		{
			mMaterialsTabViewModel = materialsTabViewModel;
		}

		/// <summary>
		/// Nothing happens when the buffer holds no entry under the key. Because the copy and move
		/// methods are async void, this catch only sees exceptions thrown before their first await,
		/// and later exceptions go to their own catch blocks.
		/// </summary>
		public void Execute()
		{
			try
			{
				if (DataBuffer.ContainsData("MaterialsTabDataBufferKeysCopyMoveData"))
				{
					var materialCopyMoveData = DataBuffer.Get<MaterialCopyMoveData>("MaterialsTabDataBufferKeysCopyMoveData");

					if (materialCopyMoveData.CopyOnly)
					{
						CopyMaterial(materialCopyMoveData);
					}
					else
					{
						// A cut entry is removed before the move begins, so this paste consumes
						// it. A copy entry stays in the buffer and can be pasted again.
						DataBuffer.Remove("MaterialsTabDataBufferKeysCopyMoveData");
						MoveMaterial(materialCopyMoveData);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while executing cut");
				mMaterialsTabViewModel.MessageDialog.ShowErrorAsync("Sorry... something went wrong");
			}
		}

		private async void CopyMaterial(MaterialCopyMoveData materialCopyMoveData)
		{
			var currentAsset = mMaterialsTabViewModel.CurrentAsset;
			// With no target asset there is nothing to paste into, so the copy is dropped without
			// a message.
			if (currentAsset == null) return;

			try
			{
				var matDetailsList = materialCopyMoveData.GetMaxMaterialDetailsList();
				var matchingMaterials = GetMatchingMaterialsByName(matDetailsList);
				if (matchingMaterials.Count > 0)
				{
					// No or Cancel stops the paste; any other answer goes on to copy.
					var result = await mMaterialsTabViewModel.MessageDialog.ShowQuestionAsync(GetAlreadyContainsMaterialsWithSameNameMessage(currentAsset, matchingMaterials), "OK, copy", "Don't copy", false, "Cancel");
					if (result == MessageDialogResult.No || result == MessageDialogResult.Cancel) return;
				}

				var copyResult = await mMaterialsTabViewModel.MatFilesManager.CopyMaterialAsync(materialCopyMoveData.Asset.FilePath, matDetailsList, currentAsset.FilePath);
				if (copyResult.IsSuccessful)
				{
					PushSuccessfullyCopiedMaterialsNotification(matDetailsList);
				}
				else
				{
					PushFailedNotification("Copy failed", copyResult.Error.Message);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while copying material");
				PushFailedNotification("Copy failed", "Sorry... something went wrong");
			}
		}

		private async void MoveMaterial(MaterialCopyMoveData materialCopyMoveData)
		{
			var currentAsset = mMaterialsTabViewModel.CurrentAsset;
			// A move into the same asset the materials came from is skipped, matching the check in
			// the command's CanPaste.
			if (currentAsset == null || currentAsset.FilePath == materialCopyMoveData.Asset.FilePath) return;

			try
			{
				var matDetailsList = materialCopyMoveData.GetMaxMaterialDetailsList();
				var matchingMaterials = GetMatchingMaterialsByName(matDetailsList);
				if (matchingMaterials.Count > 0)
				{
					var result = await mMaterialsTabViewModel.MessageDialog.ShowQuestionAsync(GetAlreadyContainsMaterialsWithSameNameMessage(currentAsset, matchingMaterials), "OK, move", "Don't move", false, "Cancel");
					// As with copy, No or Cancel aborts the move; other answers proceed.
					if (result == MessageDialogResult.No || result == MessageDialogResult.Cancel) return;
				}

				var moveResult = await mMaterialsTabViewModel.MatFilesManager.MoveMaterialAsync(materialCopyMoveData.Asset.FilePath, matDetailsList, currentAsset.FilePath);
				if (moveResult.IsSuccessful)
				{
					PushSuccessfullyMovedMaterialsNotification(matDetailsList);
				}
				else
				{
					PushFailedNotification("Move failed", moveResult.Error.Message);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while moving material");
				PushFailedNotification("Move failed", "Sorry... something went wrong");
			}
		}

		private IReadOnlyList<MaxMaterialDetails> GetMatchingMaterialsByName(IEnumerable<MaxMaterialDetails> matDetailsList)
		{
			// Returns the incoming materials whose name equals, by ordinal case-sensitive
			// comparison, the name of any material already in the tab. For example, pasting Wood
			// and Steel where Steel exists yields only Steel.
			return matDetailsList.Where(d => mMaterialsTabViewModel.MaterialsInternal.Any(vm => String.Equals(vm.Name, d.Name))).ToArray();
		}

		private string GetAlreadyContainsMaterialsWithSameNameMessage(IBaseItem currentAsset, IReadOnlyList<MaxMaterialDetails> matchingMaterialsDetailsList)
		{
			// A single clash names the material, while two or more report only the count, so 3
			// clashes give "3 materials have names that match...".
			if (matchingMaterialsDetailsList.Count() == 1)
			{
				return String.Format("'{0}' already contains material with name '{1}'", currentAsset.FileName, matchingMaterialsDetailsList.First().Name);
			}

			return String.Format("{0} materials have names that match" + "\n" + "the names of some materials in '{1}'", matchingMaterialsDetailsList.Count, currentAsset.FileName);
		}

		private void PushSuccessfullyCopiedMaterialsNotification(IEnumerable<MaxMaterialDetails> matDetailsList)
		{
			string notification = "Successfully copied material";
			// Adds the plural ending when more than one material was pasted.
			if (matDetailsList.Count() > 1) notification += "s";
			mMaterialsTabViewModel.PopupNotificationQueue.PushNotification(notification);
		}

		private void PushSuccessfullyMovedMaterialsNotification(IEnumerable<MaxMaterialDetails> matDetailsList)
		{
			string notification = "Successfully moved material";
			if (matDetailsList.Count() > 1) notification += "s";
			mMaterialsTabViewModel.PopupNotificationQueue.PushNotification(notification);
		}

		private void PushFailedNotification(string message, string errorReponse)
		{
			mMaterialsTabViewModel.PopupNotificationQueue.PushNotification(message, errorReponse);
		}
	}
}
