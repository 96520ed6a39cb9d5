/*
 * Backs one material tile in the materials tab, holding its index, name, thumbnail and renderer
 * initials, and reaching selection, dialogs, the material file manager, notifications and
 * drag-and-drop through the parent tab. Keyboard shortcuts route to rename, delete, copy and cut.
 * Delete, copy, cut and drag act on the parent's whole selection sorted by index, while rename
 * acts only on this tile. The asynchronous actions set IsLoading while they run. Failures are
 * logged on a background task and shown to the user as a notification or error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Connecter.Components.ModelsVisualizer;
using Connecter.Input;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using GongSolutions.Wpf.DragDrop;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class MaterialViewModel : BaseViewModel, IPreviewsPanelMaterialViewModel, IContextMenuSupportingViewModel
    {
        readonly MaterialsTabViewModel mParent;

        string mName;
        bool mIsSelected;
        protected BitmapSource mPreviewThumbnail;
        bool mIsLoading;

        MaterialContextMenuViewModel mContextMenuViewModel;
        DelegateCommand<DataObject> mCompleteDropCommand;

        /// <summary>
        /// Takes the first preview thumbnail, or null when the list has none.
        /// </summary>
        public static MaterialViewModel FromMaterialInfo(MaterialsTabViewModel parent,
            IBaseItem asset, MaxMaterialInfo info)
        {
            return new MaterialViewModel(parent, asset, info.Index, info.Name,
                info.RendererUsedForPreviews, info.PreviewThumbnails.FirstOrDefault());
        }

        internal IBaseItem Asset { get; private set; }
        /// <summary>
        /// Identifies the material inside its file for GetDetails, and orders the selection.
        /// </summary>
        internal int Index { get; set; }

        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Renderer { get; private set; }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (mIsSelected == value)
                {
                    return;
                }
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Rebuilt from the current selection on every read.
        /// </summary>
        public DataObject DragData { get { return CreateDragData(); } }

        public BitmapSource PreviewThumbnail
        {
            get { return mPreviewThumbnail; }
            protected set
            {
                mPreviewThumbnail = value;
                OnPropertyChanged(nameof(PreviewThumbnail));
            }
        }

        public bool IsLoading
        {
            get { return mIsLoading; }
            set
            {
                if (mIsLoading == value)
                {
                    return;
                }
                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// The interface getter returns the same lazily created instance as the public property.
        /// </summary>
        ICommonContextMenuViewModel IContextMenuSupportingViewModel.ContextMenuViewModel => ContextMenuViewModel;

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public MaterialContextMenuViewModel ContextMenuViewModel
        {
            get
            {
                if (mContextMenuViewModel == null)
                {
                    mContextMenuViewModel = new MaterialContextMenuViewModel(this);
                }
                return mContextMenuViewModel;
            }
        }

        public ICommand CompleteDropCommand
        {
            get
            {
                return (mCompleteDropCommand ?? (mCompleteDropCommand = new DelegateCommand<DataObject>(CompleteDropAction, CanCompleteDrop)));
            }
        }

        void CompleteDropAction(DataObject data)
        {
        }

        bool CanCompleteDrop(DataObject data)
        {
            return false;
        }

        /// <summary>
        /// Backing fields are assigned directly, so construction raises no change notifications.
        /// Renderer stays null when the renderer info is null or none.
        /// </summary>
        public MaterialViewModel(MaterialsTabViewModel parent, IBaseItem asset,
            int index, string name, RendererInfo rendererInfo, BitmapSource thumbnail)
        {
            mParent = parent;
            Asset = asset;
            Index = index;
            mName = name;
            mPreviewThumbnail = thumbnail;
            if (rendererInfo.IsNotNullOrNone())
            {
                Renderer = rendererInfo.Initials;
            }
        }

        public MaxMaterialDetails GetDetails()
        {
            return new MaxMaterialDetails(Asset.FilePath, Index, Name);
        }

        /// <summary>
        /// ToArray takes a snapshot, so callers that enumerate more than once see the same items
        /// even if the parent's selection changes during an await. Example: selected indices 5, 2,
        /// 8 give 2, 5, 8.
        /// </summary>
        public IEnumerable<MaterialViewModel> GetOrdeletedSelection()
        {
            return mParent.SelectedMaterials.OrderBy(vm => vm.Index).ToArray();
        }

        /// <summary>
        /// Returns true when the key was handled. F2 and Delete ignore modifiers. C and X are
        /// handled only when Control is the sole modifier, so Ctrl+Shift+C returns false.
        /// </summary>
        public bool OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F2)
            {
                Rename();
                return true;
            }

            if (e.Key == Key.Delete)
            {
                Delete();
                return true;
            }

            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.C)
                {
                    Copy();
                    return true;
                }
                if (e.Key == Key.X)
                {
                    Cut();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Cut and Copy store under the same buffer key, replacing whatever was stored there
        /// before. The copyOnly flag is the only difference between them.
        /// </summary>
        internal void Cut()
        {
            try
            {
                DataBuffer.StoreOrUpdate(
                    "MaterialsTabDataBufferKeysCopyMoveData",
                    CreateCopyMovedataForSelection(copyOnly: false));
            }
            catch (Exception ex)
            {
                LogErrorAsync(ex, "Error while executing cut");
                // The error dialog is started without being awaited.
                mParent.MessageDialog.ShowErrorAsync("Sorry... something went wrong");
            }
        }

        internal void Copy()
        {
            try
            {
                DataBuffer.StoreOrUpdate(
                    "MaterialsTabDataBufferKeysCopyMoveData",
                    CreateCopyMovedataForSelection(copyOnly: true));
            }
            catch (Exception ex)
            {
                LogErrorAsync(ex, "Error while executing copy");
                mParent.MessageDialog.ShowErrorAsync("Sorry... something went wrong");
            }
        }

        /// <summary>
        /// Exceptions are caught inside because an async void method cannot pass them to its
        /// caller.
        /// </summary>
        internal async void Rename()
        {
            try
            {
                var options = new TextInputDialogOptions()
                {
                    Caption = "Please enter new material name",
                    InitialText = Name,
                    TextSelection = new TextSelectionRange(start: 0, length: Name.Length),
                };
                TextInputDialogResult result = await mParent.TextInputDialog.ShowDialogAsync(options);
                // Cancelling or confirming an empty text does nothing.
                if (result.UserChoice == DialogUserChoice.Yes && result.Text.IsNotNullOrEmpty())
                {
                    string newName = result.Text;
                    if (!string.Equals(newName, Name)) // check for same name because this is just dumb
                    {
                        IsLoading = true;
                        try
                        {
                            MatFileActionResult renameResult = await mParent.MatFilesManager.RenameMaterialAsync(
                                GetDetails(),
                                newName,
                                ServiceMode.Normal);
                            // Name changes only on success. A status that is neither successful
                            // nor Failed leaves the name and shows no notification.
                            if (renameResult.IsSuccessful)
                            {
                                Name = newName;
                                PushSuccessfullyRenamedMaterialNotification();
                            }
                            else if (renameResult.ActionStatus == MatFileActionStatus.Failed)
                            {
                                PushFailedNotification("Renaming material failed", renameResult.Error.Message);
                            }
                        }
                        finally
                        {
                            IsLoading = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogErrorAsync(ex, "Error while renaming material");
                PushFailedNotification("Renaming material failed", "Sorry... something went wrong");
            }
        }

        /// <summary>
        /// Every selected tile and this one show loading while the confirmation and deletion run.
        /// All selected details are sent with this tile's asset file path.
        /// </summary>
        internal async void Delete()
        {
            try
            {
                IEnumerable<MaterialViewModel> selection = GetOrdeletedSelection();
                foreach (MaterialViewModel mat in selection)
                {
                    mat.IsLoading = true;
                }
                IsLoading = true;
                try
                {
                    // A lazy query over the snapshot. GetDetails runs again each time it is
                    // enumerated, by the dialog, the manager and the notification.
                    IEnumerable<MaxMaterialDetails> matDetailsList = selection.Select(vm => vm.GetDetails());
                    MessageDialogResult result = await AskUserToDeleteMaterials(matDetailsList);
                    // Only Yes proceeds. No or Cancel clear the loading flags through the finally.
                    if (result == MessageDialogResult.Yes)
                    {
                        MatFileActionResult deleteResult = await mParent.MatFilesManager.DeleteMaterialAsync(Asset.FilePath,
                            matDetailsList, ServiceMode.Normal);
                        if (deleteResult.IsSuccessful)
                        {
                            PushSuccessfullyDeleteMaterialsNotification(matDetailsList);
                        }
                        else if (deleteResult.ActionStatus == MatFileActionStatus.Failed)
                        {
                            PushFailedNotification("Delete failed", deleteResult.Error.Message);
                        }
                    }
                }
                finally
                {
                    // Loading is cleared for the selection and for this item, which may not be
                    // part of it.
                    foreach (MaterialViewModel mat in selection)
                    {
                        mat.IsLoading = false;
                    }
                    IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                LogErrorAsync(ex, "Error while deleting material");
                PushFailedNotification("Delete failed", "Sorry... something went wrong");
            }
        }

        async Task<MessageDialogResult> AskUserToDeleteMaterials(IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            int count = matDetailsList.Count();
            // One item gives the singular text. Three items give "these 3 files".
            string message = matDetailsList.Count() == 1 ? ("Are you sure you want to permanently delete this material?" +
                "\n\nThere is no turning back!") : (string.Format("Are you sure you want to permanently delete these {0} files?" +
                "\n\nThere is no turning back!", count));
            return await mParent.MessageDialog.ShowQuestionAsync(message, "Yes", "No", false, "Cancel");
        }

        DataObject CreateDragData()
        {
            return mParent.MatFilesDragDropObjectManager.CreateDataObject(
                    new MaxMaterialsDropList(Asset.FilePath,
                        GetOrdeletedSelection().Select(vm => vm.GetDetails()).ToArray()));
        }

        MaterialCopyMoveData CreateCopyMovedataForSelection(bool copyOnly)
        {
            // Each selected material is carried as its index and name, alongside this tile's
            // asset.
            return new MaterialCopyMoveData(Asset, GetOrdeletedSelection().Select(s => new CopyMoveMaterialDetails(s.Index, s.Name)), copyOnly);
        }

        void PushSuccessfullyRenamedMaterialNotification()
        {
            mParent.PopupNotificationQueue.PushNotification("Successfully renamed material");
        }

        void PushSuccessfullyDeleteMaterialsNotification(IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            string message = "Successfully deleted material";
            // With two or more materials the text becomes "Successfully deleted materials".
            if (matDetailsList.Count() > 1)
            {
                message += "s";
            }
            mParent.PopupNotificationQueue.PushNotification(message);
        }

        void PushFailedNotification(string message, string errorReponse)
        {
            mParent.PopupNotificationQueue.PushNotification(message, errorReponse);
        }

        static void LogErrorAsync(Exception ex, string errorMessage)
        {
            // Logging runs on the thread pool so the caller is not delayed. Nothing awaits it, so
            // a failure inside Log.Error is not seen here.
            Task.Run(() => Log.Error(ex, errorMessage));
        }
    }
}
