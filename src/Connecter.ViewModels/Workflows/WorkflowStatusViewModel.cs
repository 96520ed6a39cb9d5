/*
 * Represents one workflow status under a parent workflow view model, exposing the status name,
 * color, a selection flag and a displayed item count. Services are reached through the parent and
 * grandparent chain, so both must exist before any service property is read. Dropping files
 * dragged from this application onto the status turns them into items, then either adds this
 * status to each item's latest version or opens the add-new-version dialog. Failures are logged
 * and shown to the user through the popup notifications queue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Collections;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.UI.Items;

namespace Connecter.ViewModels.Workflows {
    internal class WorkflowStatusViewModel : DropHandlingViewModelBase, INavigatableCollectionItem, ISelectable {
        private bool mIsSelected;
        private string mItemsCount;

        internal WorkflowViewModel Parent { get; private set; }

        internal Status Status { get; private set; }
        /// <summary>
        /// These properties are not cached: each read goes through the parent chain again.
        /// </summary>
        internal IItemsManager ItemsManager => Parent.ItemsManager;
        internal ICurrentStateService CurrentStateService => Parent.Parent.CurrentStateService;
        internal IVersionControlSystem versionControlSystem => Parent.Parent.VersionControlSystem;
        internal IPopupNotificationsQueue PopupNotificationsQueue => Parent.Parent.PopupNotificationsQueue;
        internal IDragDropDataObjectManager DragDropDataObjectManager => Parent.Parent.DragDropDataObjectManager;
        internal IAddNewVersionDialogPresenterService AddNewVersionDialogPresenterService
            => Parent.Parent.AddNewVersionDialogPresenterService;

        public string Name => Status.Name;

        public System.Windows.Media.Color Color => Status.Color;

        public bool IsSelected {
            get => mIsSelected;
            // Change notification and the grandparent's IsSelectedChanged call happen only when
            // the value really changes, so assigning the same value again does nothing.
            set {
                if (mIsSelected == value) {
                    return;
                }

                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));

                OnIsSelected();
            }
        }

        private void OnIsSelected() {
            Parent.Parent.IsSelectedChanged(this);
        }

        public string ItemsCount {
            get => mItemsCount;
            set {
                if (mItemsCount == value) {
                    return;
                }

                mItemsCount = value;
                OnPropertyChanged(nameof(ItemsCount));
            }
        }

        /// <summary>
        /// Entering drop mode uses the same test as completing it, so the status only highlights
        /// for drops it can accept.
        /// </summary>
        protected override bool CanEnterDropMode(System.Windows.DataObject data) {
            return CanCompleteDrop(data);
        }

        protected override bool CanCompleteDrop(System.Windows.DataObject data) {
            return DragDropDataObjectManager.HasFilesDropListFromThisApp(data);
        }

        /// <summary>
        /// Being async void, this cannot be awaited by the caller, so every failure is caught here,
        /// logged and turned into a generic error popup.
        /// </summary>
        protected override async void CompleteDrop(System.Windows.DataObject data) {
            try {
                IDropList dropList;
                if (!DragDropDataObjectManager.TryGetDropListIfDraggedFromThisApp(data, out dropList)) {
                    return;
                }

                var filePaths = dropList.FilePaths;
                if (!filePaths.Any()) {
                    return;
                }

                var items = await ItemsManager.GetByFilePathsAsync(filePaths);
                if (!items.Any()) {
                    return;
                }

                // For example, if 3 dropped items all have versions, all 3 get the status; if none
                // do, the dialog opens for all 3 with this status; if 2 of 3 do, only those 2 are
                // processed and a warning is shown.
                var itemsWithVersions = items.Where(i => i.HasVersions()).ToArray();
                if (itemsWithVersions.Length == items.Count()) {
                    await AddItemsToStatusesAsync(items);
                }
                else if (itemsWithVersions.Length == 0) {
                    await AddNewVersionDialogPresenterService.ShowForAddNewVersionAsync(items, Status, AddNewVersionDialogNavigationOptions.None);
                }
                else {
                    await AddItemsToStatusesAsync(itemsWithVersions);
                    PopupNotificationsQueue.PushWarnNotification("Some assets are not versioned and will be ignored");
                }
            }
            catch(System.Exception ex) {
                sybelio.Diagnostics.Log.Error(ex, "Error while handling drop");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        /// <summary>
        /// Each item is handled in its own try block, so one failing item does not stop the rest.
        /// Only items whose content is the latest version get the status, and only when their
        /// version does not already have it, so repeated drops add nothing twice.
        /// </summary>
        private async Task AddItemsToStatusesAsync(IEnumerable<IBaseItem> items) {
            var countOfErrors = 0;
            using(var itemsEnumerator = items.GetEnumerator()) {
                while(itemsEnumerator.MoveNext()) {
                    var currentItem = itemsEnumerator.Current;
                    try {
                        var result = await versionControlSystem.GetFileContentStatusForItemAsync(currentItem);
                        if(result.Status == FileContentStatus.LatestVersion) {
                            if(!result.Version.HasStatus(Status)) {
                                await versionControlSystem.AddStatusToVersionAsync(currentItem, result.Version, Status);
                            }
                        }
                        else {
                            countOfErrors++;
                        }
                    }
                    catch(System.Exception ex) {
                        // Exceptions are logged but not added to countOfErrors, so they do not
                        // affect the popup chosen below.
                        sybelio.Diagnostics.Log.Error(ex, "Error while updating status to item");
                    }
                }
            }

            if(countOfErrors > 0) {
                // For example, 2 items that are both not the latest give the plural error, while 1
                // out of 3 gives the warning instead.
                if(countOfErrors == items.Count()) {
                    if(countOfErrors == 1) {
                        PopupNotificationsQueue.PushErrorNotification("The content of the asset is not the latest version");
                    }
                    else {
                        PopupNotificationsQueue.PushErrorNotification("The content of the assets is not the latest version");
                    }
                }
                else {
                    PopupNotificationsQueue.PushWarnNotification("The content of some assets is not the latest version and they will be ignored");
                }
            }
        }

        public WorkflowStatusViewModel(WorkflowViewModel parent, Status status) {
            Parent = parent;
            Status = status;
        }

        internal void ClearItemsCount() {
            // An empty string clears the count shown next to the status name.
            ItemsCount = string.Empty;
        }

        internal void RefreshItemsCount(List<Status> statuses) {
            // Only the list's length is used, shown in parentheses, so 4 statuses give "(4)".
            ItemsCount = string.Format("({0})", statuses.Count);
        }

        /// <summary>
        /// The parent workflow view model serves as the collection used for navigation between
        /// statuses.
        /// </summary>
        INavigatableCollection INavigatableCollectionItem.Collection => Parent;
    }
}
