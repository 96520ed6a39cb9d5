/*
 * Runs catalogue and undo actions one at a time and keeps the log that undo reads. The constructor
 * fixes the log path from settings. `CatalogueItemsAsync` clears the log, then runs a
 * `CatalogueItemsAction` that receives the same log object. `UndoLastOperationsAsync` reads the
 * log again from disk and replays it backwards through `UndoOperationsAction`. Both methods go
 * through one lock per instance, and each call builds a fresh `OperationsFile`, so it starts from
 * the current file contents.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

using Connecter.IO;

using sybelio.IO;

using Connecter.Components.ItemsCatalogger;
using IProgress = System.IProgress<Connecter.Components.ImageItemsCatalogger.IItemsCataloggerProgressInfo>;

namespace Connecter.Components.ImageItemsCatalogger
{
    /// <summary>
    /// Represents progress information for category import from folder.
    /// </summary>
    internal sealed class CatalogueItemsActionProgressInfo : IItemsCataloggerProgressInfo
    {
        /// <summary>
        /// Counters reported through `IProgress` while cataloguing runs.
        /// </summary>
        public int ProcessedDirectoriesCount { get; set; }
        public int ProcessedFilesCount { get; set; }
        public int AddedFilesCount { get; set; }
        public int TagsWithAddedFilesCount { get; set; }
        public int AddedCategoriesCount { get; set; }

        /// <summary>
        /// Returns a separate object with all five counters copied, so later increments on the
        /// original do not change a copy that was already reported.
        /// </summary>
        public CatalogueItemsActionProgressInfo Clone () => new CatalogueItemsActionProgressInfo {
            ProcessedDirectoriesCount = ProcessedDirectoriesCount,
            ProcessedFilesCount = ProcessedFilesCount,
            AddedFilesCount = AddedFilesCount,
            TagsWithAddedFilesCount = TagsWithAddedFilesCount,
            AddedCategoriesCount = AddedCategoriesCount
        };
    }

    /// <summary>
    /// Exposes functionality to catalog items.
    /// </summary>
    [PartCreationPolicy (CreationPolicy.NonShared)]
    [Export (typeof (IItemsCatalogger))]
    internal class ItemsCatalogger : IItemsCatalogger
    {
        private readonly IFileSystem mFileSystem;
        private readonly Model.ITagsManager mTagsManager;
        private readonly Model.IItemsManager mItemsManager;
        private readonly Model.IRootTagsContainer mTagsContainer;
        /// <summary>
        /// The part is `NonShared`, so every import gets its own instance and lock; the lock only
        /// orders calls made on the same instance.
        /// </summary>
        private readonly Threading.AsyncLock mLock;
        /// <summary>
        /// Resolved once here, so this instance does not see a later change to the setting.
        /// </summary>
        private readonly FilePath mOperationsFileFullPath;

        /// <summary>
        /// Gets a value indicating whether this instance has last operations.
        /// </summary>
        public bool HasLastOperations
        {
            get
            {
                // Reads and deserializes the file on every get and takes no lock; a missing or
                // unreadable file counts as no operations.
                var operationsFile = new OperationsFile (mFileSystem, mOperationsFileFullPath);
                return operationsFile.HasOperations ();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemsCatalogger"/> class.
        /// </summary>
        [ImportingConstructor]
        public ItemsCatalogger (IFileSystem fileSystem, Model.ITagsManager tagsManager, ISettingsManager settingsManager, Model.IItemsManager itemsManager, Model.IRootTagsContainer tagsContainer)
        {
            mFileSystem = fileSystem;
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mTagsContainer = tagsContainer;
            mLock = new Threading.AsyncLock ();
            mOperationsFileFullPath = ItemsCataloggerDescriptor.GetOperationsFileFullPath (settingsManager);
        }

        /// <summary>
        /// Performs import of categories from specified folder.
        /// </summary>
        /// <param name="prms">Catalogue action parameters.</param>
        /// <param name="progress">
        /// 	<see cref="IProgress"/> implementation for tracking progress.
        /// </param>
        /// <returns>
        /// Task object representing completion of action.
        /// </returns>
        public async Task CatalogueItemsAsync (CatalogueItemsActionParams prms, IProgress progress)
        {
            // The using block disposes what the lock returns when the body ends, including when
            // the action throws.
            using (await mLock.AcquireLockAsync ().ConfigureAwait (false)) {
                var operationsFile = new OperationsFile (mFileSystem, mOperationsFileFullPath);
                // Clearing writes an empty list to disk before the new run, so a later undo covers
                // only this run's operations.
                operationsFile.ClearAllOperations ();

                // The action gets this already-cleared instance, so anything it logs goes to the
                // same in-memory list and file.
                var action = new CatalogueItemsAction (mFileSystem, mTagsManager, mItemsManager, mTagsContainer, progress, operationsFile, prms);
                await action.ExecuteAsync ().ConfigureAwait (false);
            }
        }

        /// <summary>
        /// Undoes the last operations.
        /// </summary>
        public async Task UndoLastOperationsAsync ()
        {
            using (await mLock.AcquireLockAsync ().ConfigureAwait (false)) {
                // A new `OperationsFile` picks up what is on disk now, including entries kept from
                // an earlier undo that failed.
                var action = new UndoOperationsAction (mTagsManager, mItemsManager, mTagsContainer, new OperationsFile (mFileSystem, mOperationsFileFullPath));
                await action.ExecuteAsync ().ConfigureAwait (false);
            }
        }
    }
}
