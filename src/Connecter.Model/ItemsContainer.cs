/*
 * Holds the current set of items, each wrapped in an ItemSupplyResult, and answers lookups by
 * path, ID, directory or reference through DoRead, while removals go through DoWrite. Every added
 * item is subscribed to its own, its FileDescription's and (when present) its FileFormatData's
 * property notifications, and these are re-raised as container events carrying the changed object,
 * the property name and the property's current value. Removal and clearing unsubscribe the same
 * handlers, so items that leave the container stop producing container events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Sybelio.FileFormats.Core;
using sybelio.Linq;

namespace Connecter.Model
{
    public class ItemsContainer : ObjectsContainerBase<ItemSupplyResult>, IItemsContainer
    {
        public event ObjectChangeEventHandler<IBaseItem> ItemChanging;
        public event ObjectChangeEventHandler<IBaseItem> ItemChanged;
        public event ObjectChangeEventHandler<FileDescription> FileDescriptionChanged;
        public event ObjectChangeEventHandler<FileFormatData> FileFormatDataChanged;

        /// <summary>
        /// Linear scan returning the first item with this path; null when none matches or the match
        /// is not a BaseItem.
        /// </summary>
        public BaseItem GetItem(FilePath filePath)
        {
            return DoRead(() => mObjects.FirstOrDefault(r => r.Result.FilePath == filePath)?.Result as BaseItem);
        }

        public BaseItem GetItemByID(long itemID)
        {
            return DoRead(() => mObjects.FirstOrDefault(r => r.Result.ID == itemID)?.Result as BaseItem);
        }

        /// <summary>
        /// Results follow the order of itemIDs; unknown IDs are skipped and a repeated ID yields
        /// the same item twice.
        /// </summary>
        public IEnumerable<BaseItem> GetItemsByIDs(IEnumerable<long> itemIDs)
        {
            return DoRead(() =>
            {
                var result = new List<BaseItem>();
                foreach (var itemID in itemIDs)
                {
                    var itemSupplyResult = mObjects.FirstOrDefault(r => r.Result.ID == itemID);
                    if (itemSupplyResult != null)
                        result.Add(itemSupplyResult.Result as BaseItem);
                }
                return result;
            });
        }

        /// <summary>
        /// With subdirectories, an item matches when its directory equals or lies below
        /// directoryPath; otherwise only an exact directory match counts. ToArray materializes the
        /// result inside DoRead rather than returning a lazy query.
        /// </summary>
        public IEnumerable<BaseItem> GetItemsFromDirectory(DirectoryPath directoryPath, bool includeSubdirectories = true)
        {
            return DoRead(() =>
            {
                if (includeSubdirectories)
                {
                    return mObjects.Select(r => r.Result).Where(i => i.FilePath.DirectoryPath.IsEqualToOrSubdirectoryOf(directoryPath)).Cast<BaseItem>().ToArray();
                }

                return mObjects.Select(r => r.Result).Where(i => i.DirectoryPath == directoryPath).Cast<BaseItem>().ToArray();
            });
        }

        /// <summary>
        /// Compares by reference, so a different object with the same path is not considered
        /// contained; ContainsWithPath covers the path-based check.
        /// </summary>
        public bool Contains(IBaseItem item)
        {
            return DoRead(() => mObjects.Any(r => ReferenceEquals(r.Result, item)));
        }

        public bool ContainsWithPath(FilePath filePath)
        {
            return DoRead(() => mObjects.Any(r => r.Result.FilePath == filePath));
        }

        public void Remove(IBaseItem item)
        {
            DoWrite(() =>
            {
                // Looks the wrapper up by reference to the item; an item that is not in the
                // container is ignored.
                ItemSupplyResult supplyResult = this.FirstOrDefault(r => ReferenceEquals(r.Result, item));
                if (supplyResult != null)
                    base.Remove(supplyResult);
            });
        }

        public void RemoveRange(IEnumerable<IBaseItem> items)
        {
            DoWrite(() =>
            {
                var supplyResults = new List<ItemSupplyResult>();
                foreach (var item in items)
                {
                    var supplyResult = this.FirstOrDefault(r => ReferenceEquals(r.Result, item));
                    if (supplyResult != null)
                        supplyResults.Add(supplyResult);
                }
                // The base removal is called only when at least one item was found, and then once
                // for the whole batch.
                if (supplyResults.Any()) base.RemoveRange(supplyResults);
            });
        }

        protected override void OnBeforeObjectAdded(ItemSupplyResult obj)
        {
            
        }

        protected override void OnObjectAdded(ItemSupplyResult supplyResult)
        {
            AttachToItemEventHandlers(supplyResult.Result);
        }

        protected override void OnObjectRemoved(ItemSupplyResult supplyResult)
        {
            DetachFromItemEventHandlers(supplyResult.Result);
        }

        /// <summary>
        /// Unsubscribes every current item before the objects are cleared, so cleared items no
        /// longer raise container events.
        /// </summary>
        protected override void OnBeforeClearObjects()
        {
            foreach (ItemSupplyResult supplyResult in mObjects)
            {
                DetachFromItemEventHandlers(supplyResult.Result);
            }
        }

        private void AttachToItemEventHandlers(IBaseItem item)
        {
            item.PropertyChanging += OnItemPropertyChangingEventHandler;
            item.PropertyChanged += OnItemPropertyChangedEventHandler;
            item.FileDescription.PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;
            // FileFormatData is subscribed only when it is not null or empty; the detach method
            // applies the same test.
            if (!item.FileFormatData.IsNullOrEmpty())
                item.FileFormatData.PropertyChanged += OnFileFormatDataPropertyChangedEventHandler;
        }

        private void DetachFromItemEventHandlers(IBaseItem item)
        {
            item.PropertyChanging -= OnItemPropertyChangingEventHandler;
            item.PropertyChanged -= OnItemPropertyChangedEventHandler;
            item.FileDescription.PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;
            if (!item.FileFormatData.IsNullOrEmpty())
                item.FileFormatData.PropertyChanged -= OnFileFormatDataPropertyChangedEventHandler;
        }

        private void OnItemPropertyChangingEventHandler(object sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            // Raised from PropertyChanging, so the extracted value is the one the property holds
            // before the change.
            ItemChanging?.Invoke(this, ObjectChangeEventArgs.Create((IBaseItem) sender, e.PropertyName, TryExtractPropertyValue(sender, e.PropertyName)));
        }

        private void OnItemPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ItemChanged?.Invoke(this, ObjectChangeEventArgs.Create((IBaseItem)sender, e.PropertyName, TryExtractPropertyValue(sender, e.PropertyName)));
        }

        private void OnFileDescriptionPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FileDescriptionChanged?.Invoke(this, ObjectChangeEventArgs.Create((FileDescription)sender, e.PropertyName, TryExtractPropertyValue(sender, e.PropertyName)));
        }

        private void OnFileFormatDataPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FileFormatDataChanged?.Invoke(this, ObjectChangeEventArgs.Create((FileFormatData) sender, e.PropertyName, TryExtractPropertyValue(sender, e.PropertyName)));
        }
        #region Private methods

        /// <summary>
        /// Reads the named public property by reflection; any failure, such as an unknown property
        /// name (GetProperty returns null) or a throwing getter, yields null instead of an
        /// exception.
        /// </summary>
        private object TryExtractPropertyValue(object obj, string propertyName)
        {
            try
            {
                var p = obj.GetType().GetProperty(propertyName);
                return p.GetValue(obj);
            }
            catch (Exception)
            {

            }
            return null;
        }
        #endregion


    }
}
