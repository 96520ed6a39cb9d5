using System;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using sybelio.IO;
using Connecter.Model.ItemsCatalogger;
using Connecter.Threading;

namespace Connecter.Model.ImageItemsCatalogger
{
    // internal types are restricted to namespaces in the same assembly
    // note: when it was created it has to be created in a finalized state.
    [Export(typeof(IImageItemsCatalogger))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImageItemsCatalogger : IImageItemsCatalogger
    {
        // provided by dependency injection
        private readonly IFileSystem mFileSystem;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IImageFilesManager mImageFilesManager;

        // we have created this object to synchronize all the CatalogueItemsAsync() and UndoLastOperationsAsync() call
        // we use AsyncLock to synchronize the file access as well
        private readonly AsyncLock mLock;
        // holds the full path of the image items catalogger operations file
        private readonly string mOperationsFileFullPath;

        [ImportingConstructor]
        public ImageItemsCatalogger(
            IFileSystem fileSystem,
            ITagsManager tagsManager,
            IItemsManager itemsManager,
            IRootTagsContainer tagsContainer,
            ISettingsManager settingsManager,
            IImageFilesManager imageFilesManager)
        {
            mFileSystem = fileSystem;
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mTagsContainer = tagsContainer;
            mImageFilesManager = imageFilesManager;

            // One lock per instance; with the Shared creation policy this serializes all callers
            // that import this catalogger.
            mLock = new AsyncLock();
            // The path is fixed at construction, so a later settings change does not move the
            // operations file for this instance.
            mOperationsFileFullPath = ImageItemsCataloggerDescriptor.GetOperationsFileFullPath(settingsManager);
        }

        public bool HasLastOperations
        {
            get
            {
                // Reads the operations file without taking the lock, so the answer may change if a
                // run or undo is in progress.
                return OperationsFile.HasOperationsIn(mOperationsFileFullPath);
            }
        }

        public async Task CatalogueItemsAsync(CatalogueImageItemsActionParams prms, IProgress<IImageItemsCataloggerProgressInfo> progress)
        {
            // This lock will guarantee that only one syncronous call in the thread, at once, is allowed to pass.
            using (IDisposable releaser = await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // we cannot undo previous operations if there is a new catalogue filesystem action in action
                OperationsFile.ClearAllOperations(mOperationsFileFullPath);
                
                // Initializes all the operations and tags db instances needed to catalogue the filesystem.
                var catalogueFileSystemItemsAction = new CatalogueImageItemsAction(
                        mFileSystem,
                        mTagsManager,
                        mItemsManager,
                        mTagsContainer,
                        mImageFilesManager,
                        progress,
                        OperationsFile.Create(mOperationsFileFullPath),
                        prms);

                // Awaiting inside the using keeps the lock held for the whole run, so an undo
                // cannot start while the operations file is still being written.
                await catalogueFileSystemItemsAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task UndoLastOperationsAsync()
        {
            // Same lock as cataloguing, so an undo never reads the operations file while a
            // catalogue run is recording into it.
            using (IDisposable releaser = await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Initializes all the operations and tags db instances needed to undo the last operations.
                var undoLastOperationsAction = new UndoOperationsAction(
                    mTagsManager,
                    mItemsManager,
                    mTagsContainer,
                    OperationsFile.Create(mOperationsFileFullPath));

                await undoLastOperationsAction.ExecuteAsync().ConfigureAwait(false);
            }
        }
    }
}
