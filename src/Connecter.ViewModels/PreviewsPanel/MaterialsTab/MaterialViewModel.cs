/*
 * View model for one material row in a materials tab. It holds the row's index, name, renderer
 * initials, thumbnail, selection and loading state for the view. Key presses route to rename,
 * delete, copy and cut, and most of these act on the parent tab's selected materials sorted by
 * index. The parent supplies the dialogs, the file manager, the drag-drop helper and the
 * notification queue. Long operations set IsLoading while they run and report the outcome as popup
 * notifications; exceptions are logged on a background task and shown as a generic message.
 */
using sybelio.Diagnostics;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Presentation.WPF.Commands;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Connecter.ViewModels.PreviewsPanel.MaterialsTab
{
    /// <summary>
    /// Items share state through the parent: one item's delete, copy, cut or drag covers every
    /// selected item, not only itself.
    /// </summary>
    internal class MaterialViewModel : BaseViewModel,
                                       IPreviewsPanelMaterialViewModel
    {
        /// <summary>
        /// Set once in the constructor and read by every command, so it must not be null.
        /// </summary>
        private readonly MaterialsTabViewModel mParent;
        private string mName;
        private bool mIsSelected;
        protected BitmapSource mPreviewThumbnail;
        private bool mIsLoading;
        private MaterialContextMenuViewModel mContextMenuViewModel;

        private DelegateCommand<DataObject> mCompleteDropCommand;

        /// <summary>
        /// Takes the first preview thumbnail, or null when there is none; the renderer info is
        /// passed on so the constructor can reduce it to initials.
        /// </summary>
        public static MaterialViewModel FromMaterialInfo(MaterialsTabViewModel parent,
                                                         IBaseItem asset,
                                                         MaxMaterialInfo info)
        {
            return new MaterialViewModel(parent,
                                         asset,
                                         info.Index,
                                         info.Name,
                                         info.RendererUsedForPreviews,
                                         info.PreviewThumbnails.FirstOrDefault());
        }

        internal IBaseItem Asset { get; private set; }

        /// <summary>
        /// Used both to order the selection and, through GetDetails, to identify the material
        /// inside its file.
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
                // An unchanged value returns early, so no change notification is raised.
                if (mIsSelected == value) return;
                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        /// <summary>
        /// Rebuilt on every read, so a drag carries the selection as it is at the moment the view
        /// asks for it.
        /// </summary>
        public DataObject DragData => CreateDragData();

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
                if (mIsLoading == value) return;
                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        /// <summary>
        /// Created on first access and then reused for the life of this item.
        /// </summary>
        public MaterialContextMenuViewModel ContextMenuViewModel => mContextMenuViewModel ?? (mContextMenuViewModel = new MaterialContextMenuViewModel(this));



        public ICommand CompleteDropCommand
        {
            get
            {
                // Created lazily once and cached, so the view binds to the same command instance
                // each time.
                return mCompleteDropCommand ??
                       (mCompleteDropCommand = new DelegateCommand<DataObject>(CompleteDropAction,
                                                                               CanCompleteDrop));
            }
        }

        private void CompleteDropAction(DataObject data)
        {
        }

        private bool CanCompleteDrop(DataObject data)
        {
            return false; 
        }


        /// <summary>
        /// Fields are written directly rather than through the setters, so construction raises no
        /// change notifications.
        /// </summary>
        public MaterialViewModel(MaterialsTabViewModel parent,
                                 IBaseItem asset,
                                 int index,
                                 string name,
                                 RendererInfo rendererInfo,
                                 BitmapSource thumbnail)
        {
            mParent = parent;
            Asset = asset;
            Index = index;
            mName = name;
            mPreviewThumbnail = thumbnail;
            // Renderer holds the initials only when rendererInfo passes IsNotNullOrNone; otherwise
            // it stays null.
            Renderer = rendererInfo.IsNotNullOrNone() ? rendererInfo.Initials : null;
        }

        /// <summary>
        /// Combines the asset's file path with this material's index and current name; the manager
        /// uses this triple to find the material.
        /// </summary>
        public MaxMaterialDetails GetDetails()
        {
            return new MaxMaterialDetails(Asset.FilePath,
                                          Index,
                                          Name);
        }

        /// <summary>
        /// Sorts the parent's selection by ascending Index and copies it to an array, e.g. selected
        /// indices 5, 2, 3 give 2, 3, 5; the array is a snapshot unaffected by later selection
        /// changes.
        /// </summary>
        public IEnumerable<MaterialViewModel> GetOrdeletedSelection()
        {
            return mParent.SelectedMaterials.OrderBy(vm => vm.Index).ToArray();
        }


        /// <summary>
        /// Returns true when the key was handled so the caller can mark the event handled; F2 and
        /// Delete match under any modifiers.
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

            // Equality means Control must be the only modifier, so Ctrl+Shift+C falls through and
            // returns false.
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

        internal void Cut()
        {
            try
            {
                // Cut and copy store under the same key, so the latest one replaces whatever was
                // buffered before; false marks this as a move.
                DataBuffer.StoreOrUpdate("MaterialsTabDataBufferKeysCopyMoveData",
                                         CreateCopyMovedataForSelection(false));
            }
            catch (Exception ex)
            {
                LogErrorAsync(ex, "Error while executing cut");
                // The error dialog is started but not awaited, so Cut returns at once.
                mParent.MessageDialog.ShowErrorAsync("Sorry... something went wrong");
            }
        }

        internal void Copy()
        {
            try
            {
                DataBuffer.StoreOrUpdate("MaterialsTabDataBufferKeysCopyMoveData",
                                         CreateCopyMovedataForSelection(true));
            }
            catch (Exception ex)
            {
                LogErrorAsync(ex, "Error while executing copy");
                mParent.MessageDialog.ShowErrorAsync("Sorry... something went wrong");
            }
        }

        /// <summary>
        /// Being async void, any exception not caught here would escape to the caller's context, so
        /// the whole body sits inside the try.
        /// </summary>
        internal async void Rename()
        {
            try
            {
                TextInputDialogOptions options = new TextInputDialogOptions
                                                 {
                                                     Caption = "Please enter new material name",
                                                     InitialText = Name,
                                                     TextSelection = new TextSelectionRange(0, Name.Length)
                                                 };

                TextInputDialogResult res = await mParent.TextInputDialog.ShowDialogAsync(options);

                // Cancelling, or confirming an empty text, ends without a call to the manager.
                if ((res.UserChoice != DialogUserChoice.Confirmation) || (res.Text.IsNotNullOrEmpty() == false)) return;

                string materialName = res.Text;

                // An identical name, compared case-sensitively, skips the rename.
                if (String.Equals(materialName, Name)) return;

                IsLoading = true;

                // The inner finally clears IsLoading even when the manager throws and the outer
                // catch then runs.
                try
                {
                    // GetDetails still carries the old name here, since Name is only updated after
                    // a successful rename.
                    MatFileActionResult renameResult = await mParent.MatFilesManager.RenameMaterialAsync(GetDetails(), materialName);

                    if (renameResult.IsSuccessful)
                    {
                        Name = materialName;
                        PushSuccessfullyRenamedMaterialNotification();
                    }
                    else if (renameResult.ActionStatus == MatFileActionStatus.UnexpectedError)
                    {
                        PushFailedNotification("Renaming material failed",
                                               renameResult.Error.Message);
                    }
                }
                finally
                {
                    IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                LogErrorAsync(ex, "Renaming material failed");
                PushFailedNotification("Renaming material failed",
                                       "Sorry... something went wrong");
            }
        }

        internal async void Delete()
        {
            try
            {
                // The array snapshot is reused to set, read and clear the loading flags, so the
                // same items are reset in the finally.
                IEnumerable<MaterialViewModel> orderedSelection = GetOrdeletedSelection();

                foreach (MaterialViewModel vm in orderedSelection) vm.IsLoading = true;
                // Set separately because this item need not be part of the selection.
                IsLoading = true;

                try
                {
                    // Select is lazy: the count in the dialog, the manager and the success message
                    // each enumerate it again, calling GetDetails over the same snapshot.
                    IEnumerable<MaxMaterialDetails> matDetailsList = orderedSelection.Select(vm => vm.GetDetails());

                    MessageDialogResult messageResult = await AskUserToDeleteMaterials(matDetailsList);

                    if (messageResult == MessageDialogResult.Yes)
                    {
                        // Every selected material is deleted from this item's asset file path.
                        MatFileActionResult deleteResult = await mParent.MatFilesManager.DeleteMaterialAsync(Asset.FilePath,
                                                                                                             matDetailsList);

                        if (deleteResult.IsSuccessful)
                        {
                            PushSuccessfullyDeleteMaterialsNotification(matDetailsList);
                        }
                        else if (deleteResult.ActionStatus == MatFileActionStatus.UnexpectedError)
                        {
                            PushFailedNotification("Delete failed", deleteResult.Error.Message);
                        }
                    }
                }
                finally
                {
                    foreach (MaterialViewModel vm in orderedSelection) vm.IsLoading = false;
                    IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                LogErrorAsync(ex, "Delete failed");
                PushFailedNotification("Delete failed", "Sorry... something went wrong");
            }
        }

        private async Task<MessageDialogResult> AskUserToDeleteMaterials(IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            // One material gets a fixed warning; any other count, e.g. 3, gets the text built from
            // the count.
            int materialCount = matDetailsList.Count();

            string warningMessage = matDetailsList.Count() == 1
                                        ? "Are you sure you want to permanently delete this material?\n\nThere is no turning back!"
                                        : QuestionMessages.Materials.AreYouSureYouWantToDeleteMaterials(materialCount);

            // Only a Yes result goes on to delete; No and Cancel both leave the materials in
            // place.
            return await mParent.MessageDialog.ShowQuestionAsync(warningMessage,
                                                                 "Yes",
                                                                 "No",
                                                                 false,
                                                                 "Cancel");
        }

        private DataObject CreateDragData()
        {
            // The drop list pairs this asset's path with details of the whole ordered selection.
            return mParent.MatFilesDragDropObjectManager.CreateDataObject(
                new MaxMaterialsDropList(Asset.FilePath,
                                         GetOrdeletedSelection().Select(vm => vm.GetDetails()).ToArray()));
        }

        private MaterialCopyMoveData CreateCopyMovedataForSelection(bool copyOnly)
        {
            // The flag tells a copy (true) from a cut (false); the material list is passed as a
            // lazy sequence over the ordered snapshot.
            return new MaterialCopyMoveData(Asset,
                                            GetOrdeletedSelection().Select(s => new CopyMoveMaterialDetails(s.Index, s.Name)),
                                            copyOnly);
        }

        private void PushSuccessfullyRenamedMaterialNotification()
        {
            mParent.PopupNotificationQueue.PushNotification("Successfully renamed material");
        }

        private void PushSuccessfullyDeleteMaterialsNotification(IEnumerable<MaxMaterialDetails> matDetailsList)
        {
            // A count of 1 gives the singular message; 2 or more gives the plural one.
            string message = matDetailsList.Count() > 1
                                 ? "Successfully deleted materials"
                                 : "Successfully deleted material";

            mParent.PopupNotificationQueue.PushNotification(message);
        }

        private void PushFailedNotification(string message,
                                            string errorReponse)
        {
            mParent.PopupNotificationQueue.PushNotification(message,
                                                            errorReponse);
        }

        /// <summary>
        /// Despite the name this returns immediately: the log write is queued on the thread pool
        /// and never awaited.
        /// </summary>
        private static void LogErrorAsync(Exception ex,
                                          string errorMessage)
        {
            Task.Run(() => Log.Error(ex,
                                     errorMessage));
        }
    }
}
