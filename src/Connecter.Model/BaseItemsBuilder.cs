/*
 * Reconciles items already known from a catalogue with the files actually found on disk, producing
 * one combined list. Callers first register catalogued items and file infos (optionally dropping
 * catalogued entries by path) and then call BuildBaseItems. It matches each file to a catalogued
 * item by its full path, has the items factory create items for unmatched files, and appends
 * leftover catalogued items flagged as missing. Both internal collections are emptied by the
 * build, so the builder can be refilled for another pass.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Model
{
    /// <summary>
    /// Class that is used to create items for the ItemsContainer.
    /// </summary>
    internal class BaseItemsBuilder
    {
        private readonly IItemsFactory mItemsFactory;
        private readonly List<IFileInfo> mFileInfos;
        private readonly Dictionary<FilePath, IBaseItem> mCataloguedItems;

        public BaseItemsBuilder(IItemsFactory itemsFactory)
        {
            mItemsFactory = itemsFactory;
            mFileInfos = new List<IFileInfo>();
            mCataloguedItems = new Dictionary<FilePath, IBaseItem>();
        }

        public void AddCataloguedItems(IEnumerable<IBaseItem> items)
        {
            foreach (IBaseItem item in items)
            {
                // Dictionary.Add throws if two items share a file path, so each catalogued path
                // may be registered only once per build.
                mCataloguedItems.Add(item.FilePath, item);
            }
        }

        public void RemoveItem(FilePath filePath)
        {
            mCataloguedItems.Remove(filePath);
        }

        public void AddFileInfo(IFileInfo fileInfo)
        {
            mFileInfos.Add(fileInfo);
        }

        public IEnumerable<IBaseItem> BuildBaseItems()
        {
            var result = new List<IBaseItem>();
            var nonCataloguedFileInfos = new List<IFileInfo>();
            foreach (IFileInfo fileInfo in mFileInfos)
            {
                FilePath itemKey = FilePath.Create(fileInfo.FullName);
                IBaseItem catalogueItem = null;
                if (mCataloguedItems.TryGetValue(itemKey, out catalogueItem))
                {
                    // Removing the match leaves only unseen catalogued items for the missing pass
                    // below; e.g. catalogue {a, b} with files {a, c} yields a from the catalogue,
                    // c from the factory and b flagged missing.
                    mCataloguedItems.Remove(itemKey);
                    result.Add(catalogueItem);
                }
                else
                {
                    nonCataloguedFileInfos.Add(fileInfo);
                }
            }
            // Clearing here, and the dictionary after the missing pass, makes each build start
            // from empty inputs.
            mFileInfos.Clear();

            result.AddRange(mItemsFactory.CreateNonCataloguedItemsFromFileInfos(nonCataloguedFileInfos));
            foreach (var catalogueItem in mCataloguedItems.Values)
            {
                result.Add(catalogueItem);
                ((BaseItem)catalogueItem).IsFileMissingInFS = true;
            }
            mCataloguedItems.Clear();
            return result;
        }
    }
}
