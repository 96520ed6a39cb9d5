/*
 * Runs cataloguing of image items and undo of the last cataloguing one at a time, using one async
 * lock, and both work against a single operations file whose path comes from settings. A
 * cataloguing run first clears that file, then gives a new cataloguing action a handle on it,
 * along with the managers and the caller's progress reporter. Undo gives a handle on the same file
 * to an undo action. HasLastOperations reads the file directly.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;
using Connecter.Threading;
using System.Collections.Immutable;

namespace Connecter.Components.ImageItemsCatalogger
{
    /// <summary>
    /// With the Shared creation policy the container hands out one instance, so mLock orders
    /// catalogue and undo calls across all of its importers.
    /// </summary>
    [Export(typeof (IImageItemsCatalogger))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ImageItemsCatalogger : IImageItemsCatalogger
    {
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IImageFilesManager mImageFilesManager;
        private readonly AsyncLock mLock;
        private readonly string mOperationsFileFullPath;

        public bool HasLastOperations
        {
            // This does not take mLock, so it can run while a catalogue or undo call holds the
            // lock and is changing the file.
            get { return OperationsFile.HasOperationsIn(mOperationsFileFullPath); }
        }

        [ImportingConstructor]
        public ImageItemsCatalogger(sybelio.IO.IFileSystem fileSystem, ITagsManager tagsManager, IItemsManager itemsManager, IRootTagsContainer tagsContainer, ISettingsManager settingsManager, IImageFilesManager imageFilesManager)
        {
            mFileSystem = fileSystem;
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mTagsContainer = tagsContainer;
            mImageFilesManager = imageFilesManager;
            mLock = new AsyncLock();
            mOperationsFileFullPath = ImageItemsCataloggerDescriptor.GetOperationsFileFullPath(settingsManager);
        }
        public async Task CatalogueItemsAsync(CatalogueImageItemsActionParams prms, IProgress<IImageItemsCataloggerProgressInfo> progress)
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Earlier operations are wiped before the new action gets the file, so a later
                // undo cannot reach entries from runs before this one.
                OperationsFile.ClearAllOperations(mOperationsFileFullPath);

                CatalogueImageItemsAction action = new CatalogueImageItemsAction(mFileSystem, mTagsManager, mItemsManager, mTagsContainer, mImageFilesManager, progress, OperationsFile.Create(mOperationsFileFullPath), prms);
                await action.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task UndoLastOperationsAsync()
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                UndoOperationsAction action = new UndoOperationsAction(mTagsManager, mItemsManager, mTagsContainer, OperationsFile.Create(mOperationsFileFullPath));
                await action.ExecuteAsync().ConfigureAwait(false);
            }
        }
    }
}
