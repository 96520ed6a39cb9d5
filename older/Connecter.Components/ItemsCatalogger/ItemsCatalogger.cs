/*
 * Entry point for cataloguing items and for undoing the last cataloguing run, with both operations
 * serialized by one asynchronous lock. A catalogue run first empties the JSON operations file and
 * then lets CatalogueItemsAction record into it what it adds. Undo replays that file through
 * UndoOperationsAction, which removes each record it reverses. Because every run clears the file
 * first, only the most recent run can be undone.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsCatalogger;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Linq;

namespace Connecter.Model.ItemsCatalogger
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IItemsCatalogger))]
    internal class ItemsCatalogger : IItemsCatalogger
    {
        [ImportingConstructor]
        public ItemsCatalogger(IFileSystem fileSystem, ITagsManager tagsManager, ISettingsManager settingsManager, IItemsManager itemsManager, IRootTagsContainer tagsContainer)
        {
            mFileSystem = fileSystem;
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mTagsContainer = tagsContainer;
            mSettingsManager = settingsManager;
            // One lock per catalogger instance; NonShared creation gives each import its own
            // instance and therefore its own lock.
            mLock = new AsyncLock();
            mOperationsFileFullPath = ItemsCataloggerDescriptor.GetOperationsFileFullPath(settingsManager);
        }

        public async Task CatalogueItemsAsync(CatalogueItemsActionParams prms, IProgress<IItemsCataloggerProgressInfo> progress)
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Clearing must come before OperationsFile.Create, since Create reads the file and
                // the action must start from an empty record list rather than the previous run's
                // records.
                OperationsFile.ClearAllOperations(mOperationsFileFullPath);

                var catalogueAction = new CatalogueItemsAction(mFileSystem,
                                                               mTagsManager,
                                                               mItemsManager,
                                                               mTagsContainer,
                                                               progress,
                                                               OperationsFile.Create(mOperationsFileFullPath),
                                                               prms);

                await catalogueAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public bool HasLastOperations
        {
            // Re-reads and parses the whole file on every access.
            get { return OperationsFile.HasOperationsIn(mOperationsFileFullPath); }
        }

        public async Task UndoLastOperationsAsync()
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // A fresh OperationsFile loads whatever the last catalogue run saved, including
                // any records an earlier failed undo left behind.
                var action = new UndoOperationsAction(mTagsManager, mItemsManager, mTagsContainer, OperationsFile.Create(mOperationsFileFullPath));
                await action.ExecuteAsync().ConfigureAwait(false);
            }
        }

        private readonly IFileSystem mFileSystem;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly ISettingsManager mSettingsManager;
        private readonly AsyncLock mLock;
        private readonly string mOperationsFileFullPath;
    }
}
