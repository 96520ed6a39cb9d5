/*
 * Exposes cataloguing and undo as one shared MEF component, each run holding a single async lock
 * so the two never overlap. Both paths work through an operations file whose path is resolved once
 * from settings. Cataloguing empties that file and then runs the catalogue action with it; undo
 * hands a fresh handle on the same file to the undo action. Whether there is anything to undo is
 * read from the file each time it is asked.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Threading;
using sybelio.IO;

namespace Connecter.Components.ImageItemsCatalogger
{
    /// <summary>
    /// Shared creation policy gives one instance per container, so every importer uses the same
    /// lock.
    /// </summary>
    [Export(typeof(IImageItemsCatalogger))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImageItemsCatalogger : IImageItemsCatalogger
    {
        #region Instance Fields
        private readonly IFileSystem mFileSystem;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IImageFilesManager mImageFilesManager;
        /// <summary>
        /// Serializes CatalogueItemsAsync and UndoLastOperationsAsync; HasLastOperations does not
        /// take it.
        /// </summary>
        private readonly AsyncLock mLock;
        private readonly Connecter.IO.FilePath mOperationsFileFullPath;
        #endregion Instance Fields

        #region IImageItemsCatalogger Members

        public bool HasLastOperations
        {
            get
            {
                // Builds a new handle on each read, so the answer reflects the file as it is now
                // rather than cached state.
                var opFile = new OperationsFile(mFileSystem, mOperationsFileFullPath);
                return opFile.HasOperations();
            }
        }

        #endregion IImageItemsCatalogger Members

        #region Constructors

        [ImportingConstructor]
        public ImageItemsCatalogger(IFileSystem fileSystem, ITagsManager tagsManager, IItemsManager itemsManager,
            IRootTagsContainer tagsContainer, ISettingsManager settingsManager,
            IImageFilesManager imageFilesManager)
        {
            mFileSystem = fileSystem;
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mTagsContainer = tagsContainer;
            mImageFilesManager = imageFilesManager;
            mLock = new AsyncLock();
            mOperationsFileFullPath = ImageItemsCataloggerDescriptor.GetOperationsFileFullPath(settingsManager);
        }

        #endregion Constructors

        #region IImageItemsCatalogger Members

        public async Task CatalogueItemsAsync(CatalogueImageItemsActionParams prms,
            IProgress<IImageItemsCataloggerProgressInfo> progress)
        {
            // The using block releases the lock even if the action throws.
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var operationsFile = new OperationsFile(mFileSystem, mOperationsFileFullPath);
                // Clearing before the action starts means the file afterwards holds only what this
                // run adds to it.
                operationsFile.ClearAllOperations();

                var action = new CatalogueImageItemsAction(mFileSystem, mTagsManager, mItemsManager, mTagsContainer,
                    mImageFilesManager, progress, operationsFile, prms);
                await action.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task UndoLastOperationsAsync()
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var undoAction = new UndoOperationsAction(mTagsManager, mItemsManager, mTagsContainer,
                    new OperationsFile(mFileSystem, mOperationsFileFullPath));
                await undoAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        #endregion IImageItemsCatalogger Members
    }
}
