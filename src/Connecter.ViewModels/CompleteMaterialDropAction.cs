/*
 * Handles materials dropped onto a gallery item: it reads the dragged materials from the drop data
 * and loads the material list of the target item's file. It then copies the materials into that
 * file if Ctrl is held, and moves them otherwise. When dragged and target materials share names, a
 * question dialog comes first. Results go to popup notifications. The view model's IsProcessing
 * flag is on from the point the drag data is recognized until the work ends.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
    internal class CompleteMaterialDropAction
    {
        private readonly GalleryItemViewModel mViewModel;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMatFilesManager mMatFilesManager;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IMatFilesDragDropObjectManager mMatFilesDragDropObjectManager;
        private readonly DataObject mData;

        private IBaseItem Item => mViewModel.Item;

        public CompleteMaterialDropAction(GalleryItemViewModel viewModel, IMessageDialog messageDialog, IMatFilesManager matFilesManager, IPopupNotificationsQueue popupNotificationsQueue, IMatFilesDragDropObjectManager matFilesDragDropObjectManager, DataObject data)
        {
            mViewModel = viewModel;
            mMessageDialog = messageDialog;
            mMatFilesManager = matFilesManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mMatFilesDragDropObjectManager = matFilesDragDropObjectManager;
            mData = data;
        }

        /// <summary>
        /// "Don't copy"/"Don't move" (No) or Cancel aborts a clash prompt; any exception ends in a
        /// generic popup.
        /// </summary>
        public async Task ExecuteAsync()
        {
            try
            {
                // Ctrl is read before any await, so key changes while the lookup or a dialog is
                // pending cannot switch between copy and move.
                var copyDataObject = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

                MaxMaterialsDropList dropList;
                // Data that isn't a recognized material drag ends the action silently, before
                // IsProcessing is set.
                if (!mMatFilesDragDropObjectManager.TryGetDraggedMaterial(mData, out dropList)) return;
                mViewModel.IsProcessing = true;
                try
                {
                    var getResult = await mMatFilesManager.GetMaterialDetailsListAsync(Item.FilePath);
                    // A popup appears only for the Failed status; other unsuccessful statuses end
                    // the action quietly.
                    if (getResult.IsSuccessful == false)
                    {
                        if (getResult.ActionStatus == MatFileActionStatus.Failed)
                        {
                            PushFailedNotification(getResult.Error.Message);
                        }
                        return;
                    }
                    if (copyDataObject)
                    {
                        await CopyMaterialAsync(dropList, getResult.MaterialDetailsList);
                        return;
                    }
                    await MoveMateriasAsync(dropList, getResult.MaterialDetailsList);
                    return;
                }
                finally
                {
                    // This resets the flag even when a step throws; the exception then reaches the
                    // outer catch.
                    mViewModel.IsProcessing = false;
                }
            }
            catch (System.Exception exc)
            {
                // Any exception from the lookup, dialog, copy or move ends here, with the detail
                // only in the log.
                Log.Error(exc, "Error while adding material");
                mPopupNotificationsQueue.PushNotification("Sorry... something went wrong");
            }
        }

        private async Task CopyMaterialAsync(MaxMaterialsDropList dropList, System.Collections.Generic.IEnumerable<MaxMaterialDetails> dropTargetMatDetailsList)
        {
            var matDetailsList = dropList.MaterialDetailsList;

            // Only name clashes matter here; dragged materials with new names never prompt.
            var matchingMaterialsDetailsList = GetMatchingMaterialsByName(matDetailsList, dropTargetMatDetailsList);
            if (matchingMaterialsDetailsList.Count > 0)
            {
                var dialogResult = await mMessageDialog.ShowQuestionAsync(GetAlreadyContainsMaterialsWithSameNameMessage(Item, matchingMaterialsDetailsList), "OK, copy", "Don't copy", showCancel: true, cancelButtonCaption: "Cancel");
                // Only No or Cancel aborts; Yes, or any other result, goes ahead with the whole
                // dragged list.
                if (dialogResult == MessageDialogResult.No || dialogResult == MessageDialogResult.Cancel) return;
            }

            // The full dragged list is copied, not just the clashing materials, from the source
            // file into the target item's file.
            var getResult = await mMatFilesManager.CopyMaterialAsync(dropList.FilePath, matDetailsList, Item.FilePath);
            if (getResult.IsSuccessful)
            {
                mPopupNotificationsQueue.PushSuccessfullyCopiedMaterialsNotification(dropList.MaterialDetailsList);
                return;
            }
            // As in ExecuteAsync, unsuccessful results other than Failed produce no popup.
            if (getResult.ActionStatus == MatFileActionStatus.Failed)
            {
                PushFailedNotification("Copy failed", getResult.Error.Message);
            }
        }

        /// <summary>
        /// Same flow as CopyMaterialAsync, with move captions, MoveMaterialAsync and a
        /// moved-materials popup.
        /// </summary>
        private async Task MoveMateriasAsync(MaxMaterialsDropList dropList, System.Collections.Generic.IEnumerable<MaxMaterialDetails> dropTargetMatDetailsList)
        {
            var matDetailsList = dropList.MaterialDetailsList;

            var matchingMaterialsDetailsList = GetMatchingMaterialsByName(matDetailsList, dropTargetMatDetailsList);
            if (matchingMaterialsDetailsList.Count > 0)
            {
                var dialogResult = await mMessageDialog.ShowQuestionAsync(GetAlreadyContainsMaterialsWithSameNameMessage(Item, matchingMaterialsDetailsList), "OK, move", "Don't move", showCancel: true, cancelButtonCaption: "Cancel");
                if (dialogResult == MessageDialogResult.No || dialogResult == MessageDialogResult.Cancel) return;
            }

            var getResult = await mMatFilesManager.MoveMaterialAsync(dropList.FilePath, matDetailsList, Item.FilePath);
            if (getResult.IsSuccessful)
            {
                mPopupNotificationsQueue.PushSuccessfullyMovedMaterialsNotification(dropList.MaterialDetailsList);
                return;
            }
            if (getResult.ActionStatus == MatFileActionStatus.Failed)
            {
                PushFailedNotification("Move failed", getResult.Error.Message);
            }
        }

        private System.Collections.Generic.IReadOnlyList<MaxMaterialDetails> GetMatchingMaterialsByName(System.Collections.Generic.IEnumerable<MaxMaterialDetails> matDetailsList, System.Collections.Generic.IEnumerable<MaxMaterialDetails> dropTargetMatDetailsList)
        {
            // Names are compared exactly and case-sensitively. For example, dragged {A, B, C}
            // against target {b, C} gives {C}. Each dragged entry scans the whole target list, and
            // duplicate dragged names each appear in the result.
            return matDetailsList.Where(d => dropTargetMatDetailsList.Any(vm => string.Equals(vm.Name, d.Name))).ToArray();
        }

        private static string GetAlreadyContainsMaterialsWithSameNameMessage(IBaseItem currentAsset, System.Collections.Generic.IReadOnlyList<MaxMaterialDetails> matchingMaterialsDetailsList)
        {
            // Callers pass only non-empty lists. One clash names that material; three clashes give
            // "3 materials have names that match…".
            if (matchingMaterialsDetailsList.Count() == 1)
            {
                return $"'{currentAsset.FileName}' already contains material with name '{matchingMaterialsDetailsList.First().Name}'";
            }
            return $"{matchingMaterialsDetailsList.Count} materials have names that match\nthe names of some materials in '{currentAsset.FileName}'";
        }

        /// <summary>
        /// The text becomes the popup message and the optional error the detail. ExecuteAsync
        /// passes the error text itself as the message.
        /// </summary>
        private void PushFailedNotification(string message, string errorReponse = null)
        {
            mPopupNotificationsQueue.PushNotification(message, errorReponse);
        }
    }
}
