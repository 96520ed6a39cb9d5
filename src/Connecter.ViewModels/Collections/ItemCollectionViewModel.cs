/*
 * Presents one item collection in the collections list. It mirrors the collection's name and a
 * formatted item count, and renames the collection when edit mode ends with a changed name. It
 * accepts drops of files dragged from this app or of collections. Services all come from the
 * parent view model. Changes raised by the collection are applied through the dispatcher, and the
 * subscription made in the collection constructor is removed in OnDispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.ViewModels.Collections
{
    internal class ItemCollectionViewModel : ItemCollectionsItemViewModelBase, IDataObjectProvider
    {
        /// <summary>
        /// Each service is read from the parent on every access, so the parent must be set before
        /// any of these are used.
        /// </summary>
        internal IItemsManager ItemsManager { get { return mParent.ItemsManager; } }
        internal IDispatcherService Dispatcher { get { return mParent.Dispatcher; } }
        internal IItemCollectionsManager ItemCollectionsManager { get { return mParent.ItemCollectionsManager; } }
        internal IPopupNotificationsQueue PopupNotificationsQueue { get { return mParent.PopupNotificationsQueue; } }
        internal IDragDropDataObjectManager DragDropDataObjectManager { get { return mParent.DragDropDataObjectManager; } }

        internal IItemsCollection Collection { get; private set; }
        internal ItemCollectionsGroupViewModel Group { get; set; }

        private string mItemsCount;
        public string ItemsCount
        {
            get { return mItemsCount; }
            set
            {
                // Equal strings raise no PropertyChanged, so repeated count refreshes do not
                // notify bindings.
                if (string.Equals(mItemsCount, value))
                    return;

                mItemsCount = value;
                OnPropertyChanged("ItemsCount");
            }
        }


        #region Initialization

        /// <summary>
        /// Leaves Collection and Group null; the item count text is taken as given rather than
        /// computed.
        /// </summary>
        public ItemCollectionViewModel(ItemCollectionsViewModel parent, string name, string itemsCount) : base(parent)
        {
            mName = name;
            mItemsCount = itemsCount;
        }

        public ItemCollectionViewModel(ItemCollectionsViewModel parent, ItemCollectionsGroupViewModel group, IItemsCollection collection) : base(parent)
        {
            Group = group;
            Collection = collection;

            mName = Collection.Name;
            mItemsCount = GetItemsCount();

            Collection.PropertyChanged += OnCollectionPropertyChangedEventHandler;
        }

        #endregion

        public DataObject GetDataObject()
        {
            // Packs every collection in the parent's current selection, not only this one, so
            // dragging one selected entry carries the whole selection.
            return DataObjectService.CreateDataObjectForItemsCollections(mParent.CollectionsSelection.Items);
        }
        #region IDragDropDataObjectAcceptor Members


        #region Drag Enter

        protected override bool CanEnterDropMode(DataObject data)
        {
            return CanCompleteDrop(data);
        }

        protected override bool CanCompleteDrop(DataObject data)
        {
            // Accepts either a file drop list produced by this app or data holding collections;
            // the same test decides entering drop mode.
            return DragDropDataObjectManager.HasFilesDropListFromThisApp(data) || data.ContainsItemsCollections();
        }

        protected override void EnterDropMode(DataObject data)
        {
            // The drop feedback view is shown only for file drops, not for collection drops.
            if (data.ContainsItemsCollections())
            {
                ShowDropForFeedbackView = false;
            }
            else
            {
                ShowDropForFeedbackView = true;
            }
        }

        #endregion


        #region Drop

        /// <summary>
        /// Being async void, no caller can observe failures, so all exceptions are caught, logged
        /// and reported as a popup. Only a drop list from this app is acted on: its paths are
        /// resolved to items, and no paths or no resolved items means nothing is added.
        /// </summary>
        protected async override void CompleteDrop(DataObject data)
        {
            try
            {
                // Get all dropped items
                IDropList dropList;
                if (DragDropDataObjectManager.TryGetDropListIfDraggedFromThisApp(data, out dropList))
                {
                    IEnumerable<FilePath> filePaths = dropList.FilePaths;
                    if (filePaths.Any())
                    {
                        IEnumerable<IBaseItem> items = await ItemsManager.GetByFilePathsAsync(filePaths);
                        if(items.Any())
                            await ItemCollectionsManager.AddItemsToCollectionAsync(items, Collection).ConfigureAwait(false);

                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while handling drop");
                PopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        #endregion

        protected override void LeaveDropMode()
        {
            ShowDropForFeedbackView = false;
        }

        #endregion
        
        protected async override void OnIsInEditModeChanged()
        {
            base.OnIsInEditModeChanged();

            // Saving happens only when edit mode ends, and only if the edited name differs from
            // the stored one. Entries built by the name-only constructor have no Collection and skip it.
            if (IsInEditMode)
                return;

            if (Collection != null && !string.Equals(Name, Collection.Name))
                await RenameCollectionAsync();
        }

        async Task RenameCollectionAsync()
        {
            try
            {
                // Errors are logged and shown as a popup instead of propagating to the async void
                // edit-mode handler.
                await ItemCollectionsManager.RenameCollectionAsync(Collection, Name).ConfigureAwait(false);
            }
            catch (Exception e) 
            {
                Log.Error(e, "Error while renaming group");
                PopupNotificationsQueue.PushErrorNotification("Error while renaming group");
            }
        }

        void OnCollectionPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // The update is queued twice on the application-idle callback before it runs, and
            // reads Collection there rather than inside the event handler.
            Dispatcher.OnApplicationIdle(() =>
            {
                Dispatcher.OnApplicationIdle(() =>
                {
                    // A Name change also refreshes the group, and an ItemIDs change recomputes the
                    // count text; other properties are ignored.
                    if (e.PropertyName == "Name")
                    {
                        Name = Collection.Name;

                        if (Group != null)
                            Group.RefreshItems();
                    }
                    else if (e.PropertyName == "ItemIDs")
                    {
                        ItemsCount = GetItemsCount();
                    }
                });
            });

        }

        string GetItemsCount()
        {
            // For example, three item IDs give "(3)", while zero IDs give an empty string so no
            // count is shown.
            if (Collection.ItemIDs.Count > 0)
                return string.Format("({0})", Collection.ItemIDs.Count);
            return string.Empty;
        }

        protected override void OnDispose()
        {
            base.OnDispose();

            // Entries made by the name-only constructor have no Collection and never subscribed.
            if (Collection != null)
                Collection.PropertyChanged -= OnCollectionPropertyChangedEventHandler;
        }
    }
}
