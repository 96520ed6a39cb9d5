/*
 * Builds and inspects WPF DataObjects for drag and drop. For outgoing drags of items, the
 * MEF-imported providers are tried in the order they were imported. If none of them applies, the
 * code falls back to a plain file drop list of the items' full paths, and marks the result as
 * coming from this application. For incoming data, a drop list is built by trying the providers
 * first, then the standard file drop list, then a repository, then archive entries. Material and
 * archive-entry work is delegated to other services.
 */
namespace Connecter.Model {
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;

    using Connecter;
    using Connecter.Input;

    /// <summary>
    /// Shared creation policy means the MEF container hands every importer the same instance.
    /// </summary>
    [Export(typeof(IDragDropDataObjectManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DragDropDataObjectManager : IDragDropDataObjectManager {
        private readonly IKeyboardService mKeyboardService;
        private readonly IMatFilesDragDropObjectManager mMatFilesDragDropObjectManager;
        /// <summary>
        /// Providers are walked in enumeration order, so the first one that accepts the data wins
        /// in every method below.
        /// </summary>
        private readonly IEnumerable<IDragDropDataObjectProvider> mDataObjectProviders;

        [ImportingConstructor]
        public DragDropDataObjectManager(IKeyboardService keyboardService,
            IMatFilesDragDropObjectManager matFilesDragDropObjectManager,
            [ImportMany] IEnumerable<IDragDropDataObjectProvider> dataObjectProvider) {
            mKeyboardService = keyboardService;
            mMatFilesDragDropObjectManager = matFilesDragDropObjectManager;
            mDataObjectProviders = dataObjectProvider;
        }
        
        public bool IsDraggingMaterial(DataObject data) {
            return mMatFilesDragDropObjectManager.IsDraggingMaterial(data);
        }

        /// <summary>
        /// Items whose file is missing from the file system are filtered out first. If none remain,
        /// an unmarked empty DataObject from DataObjectService is returned.
        /// </summary>
        public DataObject CreateDataObject(IEnumerable<BusinessObjects.IBaseItem> items) {
            var itemsArray = items.Where(itm => !itm.IsFileMissingInFS).ToArray();
            if (itemsArray.Length == 0) {
                return DataObjectService.CreateDataObject();
            }

            DataObject dataObject = null;
            // if alt is pressed, we want to only drop files, no info
            if (mKeyboardService.IsAltActive()) {
                dataObject = CreateDefaultDataObject(itemsArray);
            } else {
                foreach (var provider in mDataObjectProviders) {
                    // Providers receive the original items sequence. Only the fallback uses the
                    // filtered array.
                    if (provider.TryCreateDataObject(items, out dataObject)) {
                        break;
                    }
                }
                if (dataObject == null) {
                    dataObject = CreateDefaultDataObject(itemsArray);
                }
            }
            // Every non-empty result is marked, so IsDataObjectFromThisApplication can later
            // recognise drags that start here.
            DataObjectService.MarkDataObjectFromThisApp(dataObject);
            return dataObject;
        }

        public DataObject CreateDataObject(ArchiveEntriesList dragInfo) {
            return DataObjectService.CreateDataObjectForArchiveEntries(dragInfo);
        }

        public bool IsDataObjectFromThisApplication(DataObject data) {
            return DataObjectService.IsDataObjectFromThisApplication(data);
        }

        /// <summary>
        /// The first provider that claims the data decides the answer. Otherwise any entry in the
        /// standard file drop list counts, so a list with one path returns true.
        /// </summary>
        public bool ContainsFilesDropList(DataObject data) {
            var provider = mDataObjectProviders.FirstOrDefault(p => p.ProvidesServicesFor(data));

            if (provider != null) {
                return provider.IsDraggingFiles(data);
            }
            var list = data.GetFileDropList();
            return list.Count > 0;
        }

        /// <summary>
        /// Gets a read only enumerable list of paths
        /// </summary>
        public bool TryGetDropList(DataObject data, out IDropList dropList) {
            // Lists from providers become a FilesOnlyDropList, while every other source becomes a
            // DropList. The checks run in a fixed order, so data that carries both file paths and
            // a repository produces the file list.
            IEnumerable<string> items = null;
            foreach (var provider in mDataObjectProviders) {
                if (provider.TryGetFilesDropList(data, out items)) {
                    dropList = new FilesOnlyDropList(items);
                    return true;
                }
            }

            // GetFileDropList returns a StringCollection. It is copied to a string array so the
            // Any check and the DropList read the same snapshot.
            items = data.GetFileDropList().Cast<string>().ToArray();
            if (items.Any()) {
                dropList = new DropList(items);
                return true;
            }
            
            if (data.ContainsRepository()) {
                var repository = data.GetRepository();
                // A dragged repository is turned into a drop list holding only its directory path.
                dropList = new DropList(repository.DirectoryPath);
                return true;
            }
            if (data.ContainsArchiveEntries()) {
                dropList = new DropList(data.GetArchiveEntries());
                return true;
            }

            // Reached when no provider and no known format matched. The out value is null.
            dropList = null;
            return false;
        }

        /// <summary>
        /// This collects each item's full path. When there are no items, the file drop list is left
        /// unset and a DataObject with no data is returned.
        /// </summary>
        private DataObject CreateDefaultDataObject(IEnumerable<BusinessObjects.IBaseItem> items) {
            StringCollection col = new StringCollection();
            foreach (BusinessObjects.IBaseItem item in items) {
                col.Add(item.FilePath.FullPath);
            }
            DataObject dataObject = new DataObject();

            if (col.Count != 0) {
                dataObject.SetFileDropList(col);
            }
            return dataObject;
        }
    }
}
