/*
 * Context menu for the materials tab, offering Refresh and Paste. Paste reads a
 * MaterialCopyMoveData from DataBuffer under a fixed key. Copy data stays in the buffer and can be
 * pasted again, while move data is removed before moving and so is used once. Both paths ask the
 * user to confirm when names clash with materials in the current asset, then call MatFilesManager
 * with source path, material list and target path, and report the outcome as popup notifications.
 * CopyMaterial and MoveMaterial are async void and catch and report their own errors.
 */
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using Connecter.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class MaterialsTabContextMenuViewModel : BaseViewModel, ICommonContextMenuViewModel
    {
        private readonly MaterialsTabViewModel mMaterialsTabViewModel;

        private bool mIsContextMenuOpened; 
        
        public ImmutableArray<IRefreshableViewModel> ContextMenuCommands { get; private set; }

        IEnumerable ICommonContextMenuViewModel.ContextMenuCommands => ContextMenuCommands;

        public bool IsContextMenuOpened
        {
            get{ return mIsContextMenuOpened;}
            set
            {
                if (mIsContextMenuOpened == value)
                {
                    return;
                }
                mIsContextMenuOpened = value;
                OnPropertyChanged("IsContextMenuOpened");
                OnIsContextMenuOpenedChanged();
            }
        }

        private void OnIsContextMenuOpenedChanged()
        {
            if(mIsContextMenuOpened == false)
            {
                return;
            }
            foreach (IRefreshableViewModel cmd in ContextMenuCommands)
            {
                cmd.RefreshProperties();
            }
        }
        
        public IViewModelCommand PasteCommand { get; private set; }

        private void PasteCommandAction()
        {
            try
            {
                // An empty buffer makes paste a no-op.
                if (DataBuffer.ContainsData("MaterialsTabDataBufferKeysCopyMoveData"))
                {
                    var copyMoveData = DataBuffer.Get<MaterialCopyMoveData>("MaterialsTabDataBufferKeysCopyMoveData");
                    if (copyMoveData.CopyOnly)
                    {
                        CopyMaterial(copyMoveData);
                    }
                    else
                    {
                        // The entry is removed before the move starts, so it is gone even if the
                        // user then declines or the move fails, and a second paste cannot repeat
                        // the move.
                        DataBuffer.Remove("MaterialsTabDataBufferKeysCopyMoveData");
                        MoveMaterial(copyMoveData);
                    }
                }
            }
            catch (Exception ex)
            {
                // Only errors raised before the first await inside CopyMaterial or MoveMaterial
                // reach here, since later errors surface inside those async void methods.
                Log.Error(ex, "Error while executing cut");
                mMaterialsTabViewModel.MessageDialog.ShowErrorAsync("Sorry... something went wrong");
            }
        }

        /// <summary>
        /// Copy data can be pasted into any asset, including its own source. Move data needs a
        /// current asset whose FilePath differs in an ordinal string comparison, so cutting from
        /// asset A and pasting while A is current gives false.
        /// </summary>
        private bool CanPaste()
        {
            MaterialCopyMoveData copyMoveData;
            if (!DataBuffer.TryGet("MaterialsTabDataBufferKeysCopyMoveData", out copyMoveData))
            {
                return false;
            }
            if (copyMoveData.CopyOnly)
            {
                return true;
            }
            return mMaterialsTabViewModel.CurrentAsset != null && copyMoveData.Asset.FilePath != mMaterialsTabViewModel.CurrentAsset.FilePath;
        }

        /// <summary>
        /// With no current asset, the copy is silently skipped.
        /// </summary>
        private async void CopyMaterial(MaterialCopyMoveData materialCopyMoveData)
        {
            var currentAsset = mMaterialsTabViewModel.CurrentAsset;
            if (currentAsset == null)
            {
                return;
            }
            try
            {
                // The list is built once and reused for the name check, the copy call and the
                // plural in the success message.
                var materialIndicesAndNames = materialCopyMoveData.GetMaxMaterialDetailsList();
                var matchingMaterialsDetailsList = GetMatchingMaterialsByName(materialIndicesAndNames);
                if (matchingMaterialsDetailsList.Count > 0)
                {
                    var dialogResult = await mMaterialsTabViewModel.MessageDialog.ShowQuestionAsync
                    (
                        GetAlreadyContainsMaterialsWithSameNameMessage(currentAsset, matchingMaterialsDetailsList),
                        "OK, copy",
                        "Don't copy",
                        false,
                        "Cancel"
                    );
                    // "Don't copy" (No) or Cancel aborts; only "OK, copy" carries on to the copy
                    // call, and how clashing names are treated is up to MatFilesManager.
                    if (dialogResult == MessageDialogResult.No || dialogResult == MessageDialogResult.Cancel)
                    {
                        return;
                    }
                }
      
                var materialFilesCopyResult = await mMaterialsTabViewModel.MatFilesManager.CopyMaterialAsync(materialCopyMoveData.Asset.FilePath, materialIndicesAndNames, currentAsset.FilePath);
                if (materialFilesCopyResult.IsSuccessful)
                {
                    PushSuccessfullyCopiedMaterialsNotification(materialIndicesAndNames);
                }
                else
                {
                    // A failed result shows its own error message in the notification.
                    PushFailedNotification("Copy failed", materialFilesCopyResult.Error.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while copying material");
                PushFailedNotification("Copy failed", "Sorry... something went wrong");
            }
        }

        /// <summary>
        /// Repeats the same-file check from CanPaste because the public Paste method reaches this
        /// path without going through CanPaste.
        /// </summary>
        private async void MoveMaterial(MaterialCopyMoveData materialCopyMoveData)
        {
            var currentAsset = mMaterialsTabViewModel.CurrentAsset;
            if (currentAsset == null || currentAsset.FilePath == materialCopyMoveData.Asset.FilePath)
            {
                return;
            }
            try
            {
                var materialIndicesAndNames = materialCopyMoveData.GetMaxMaterialDetailsList();
                var matchingMaterialsDetailsList = GetMatchingMaterialsByName(materialIndicesAndNames);
                if (matchingMaterialsDetailsList.Count > 0)
                {
                    var dialogResult = await mMaterialsTabViewModel.MessageDialog.ShowQuestionAsync
                    (
                        GetAlreadyContainsMaterialsWithSameNameMessage(currentAsset, matchingMaterialsDetailsList),
                        "OK, move",
                        "Don't move",
                        false,
                        "Cancel"
                    );
                    // As with copy, only the first button (Yes) continues.
                    if (dialogResult == MessageDialogResult.No || dialogResult == MessageDialogResult.Cancel)
                    {
                        return;
                    }
                }
                var materialFilesMoveResult = await mMaterialsTabViewModel.MatFilesManager.MoveMaterialAsync(materialCopyMoveData.Asset.FilePath, materialIndicesAndNames, currentAsset.FilePath);
                if (materialFilesMoveResult.IsSuccessful)
                {
                    PushSuccessfullyMovedMaterialsNotification(materialIndicesAndNames);
                }
                else
                {
                    PushFailedNotification("Move failed", materialFilesMoveResult.Error.Message);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while moving material");
                PushFailedNotification("Move failed", "Sorry... something went wrong");
            }
        }
        
        /// <summary>
        /// Exact, case-sensitive ordinal match against the names already in the current tab.
        /// Copying "Steel" and "Glass" into a tab that holds "Steel" returns one entry.
        /// </summary>
        private IReadOnlyList<MaxMaterialDetails> GetMatchingMaterialsByName(IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            return
            (
                from d in matDetailsList
                where mMaterialsTabViewModel.MaterialsInternal.Any(vm => string.Equals(vm.Name, d.Name))
                select d
            ).ToArray();
        }

        /// <summary>
        /// Only called with at least one match. One match names that material, and more than one
        /// gives just the count.
        /// </summary>
        private static string GetAlreadyContainsMaterialsWithSameNameMessage(IBaseItem currentAsset, IReadOnlyList<MaxMaterialDetails> matchingMaterialsDetailsList)
        {
            if (matchingMaterialsDetailsList.Count() == 1)
            {
                return $"'{currentAsset.FileName}' already contains material with name '{matchingMaterialsDetailsList.First().Name}'"; 
            }
            return $"{matchingMaterialsDetailsList.Count} materials have names that match\nthe names of some materials in '{currentAsset.FileName}'";
        }

        public IViewModelCommand RefreshCommand { get; private set; }

        private void RefreshCommandAction()
        {
            mMaterialsTabViewModel.ForceRefreshView();
        }

        /// <summary>
        /// Paste is enabled through CanPaste. The menu lists Refresh first and Paste second.
        /// </summary>
        public MaterialsTabContextMenuViewModel(MaterialsTabViewModel materialsTabViewModel)
        {
            mMaterialsTabViewModel = materialsTabViewModel;
            PasteCommand = new ViewModelCommand("Paste", PasteCommandAction, CanPaste);
            RefreshCommand = new ViewModelCommand("Refresh", RefreshCommandAction);
            ContextMenuCommands = ImmutableArray.Create<IRefreshableViewModel>
            (
                RefreshCommand,
                PasteCommand
            );
        }

        /// <summary>
        /// Runs the paste action directly, without the CanPaste check that the command applies.
        /// </summary>
        public void Paste()
        {
            PasteCommandAction();
        }

        private void PushSuccessfullyCopiedMaterialsNotification(IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            var s = "Successfully copied material";
            // Pluralizes when more than one material was copied, so 3 materials gives
            // "Successfully copied materials".
            if (matDetailsList.Count() > 1)
            {
                s += "s";
            }
            mMaterialsTabViewModel.PopupNotificationQueue.PushNotification(s);
        }

        private void PushSuccessfullyMovedMaterialsNotification(IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            var s = "Successfully moved material";
            // Same pluralizing rule as the copy notification.
            if (matDetailsList.Count() > 1)
            {
                s += "s";
            }
            mMaterialsTabViewModel.PopupNotificationQueue.PushNotification(s);
        }

        private void PushFailedNotification(string message, string errorReponse)
        {
            // Pushes a two-part notification: the short failure title and the error detail.
            mMaterialsTabViewModel.PopupNotificationQueue.PushNotification(message, errorReponse);
        }
    }
}
