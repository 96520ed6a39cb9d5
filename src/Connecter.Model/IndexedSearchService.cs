/*
 * Keeps a searchable index of asset metadata. Each processing run builds a new index in a random
 * subdirectory through IndexedSearchProcessor. When the run ends, searches are switched to that
 * directory and the previous one is deleted. mCurrentDirectoryLock lets searches and that switch
 * run only one at a time, so a search never opens a directory while it is being replaced. Until
 * the first run has ended, searches return no results. StartProcessingAsync must run before
 * ProcessAsync and EndProcessingAsync, because only it sets mCurrentProcessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.Items;
using System.ComponentModel.Composition;
using Connecter.Threading;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;
using Connecter.Model.Search;
using Connecter.Extensibility;

namespace Connecter.Model
{
    class IndexedSearchService : IAssetMetadataProcessor, IInitializationAction, IOrderable
    {
        /// <summary>
        /// Passed to the settings manager to get this component's own directory.
        /// </summary>
        private const string ComponentName = "IndexedSearch";

        private readonly IFileSystem mFileSystem;
        private readonly DirectoryPath mComponentDirectoryPath;
        private readonly AsyncLock mCurrentDirectoryLock = new AsyncLock();
        private DirectoryPath mCurrentIndexDirectoryPath;
        private IndexedSearchProcessor mCurrentProcessor;

        public bool IsEnabled { get; private set; }

        double IOrderable.OrderingPriority
        {
            // No other double priority can exceed this value.
            get { return double.MaxValue; }
        }

        [ImportingConstructor]
        public IndexedSearchService(IFileSystem fileSystem, ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            mComponentDirectoryPath = settingsManager.GetComponentDirectory(ComponentName);
        }

        public async Task<IEnumerable<FilePath>> SearchAsync(string searchTerm, CancellationToken cancellationToken)
        {
            using(await mCurrentDirectoryLock.AcquireLockAsync(cancellationToken).ConfigureAwait(false))
            {
                // Stays null or empty until the first processing run has ended.
                if(mCurrentIndexDirectoryPath.IsNullOrEmpty())
                {
                    return Enumerable.Empty<FilePath>();
                }
                // A new service is opened for each search and disposed afterwards. ToArray
                // materializes the results before disposal, so the lazy Select does not run
                // against a closed index.
                using (LuceneSearchService lss = new LuceneSearchService(mCurrentIndexDirectoryPath))
                {
                    var results = lss.Search(searchTerm, ItemSearchIndexFactory.FilesSearchFields);
                    return results.Select(i => i.ItemKey.ToFilePath()).ToArray();
                }
            }
        }

        void IInitializationAction.Execute()
        {
            //Clear the directory on startup because we do not (yet) implement
            //the incremental logic.
            mFileSystem.DeleteDirectory(mComponentDirectoryPath);
        }

        async Task IAssetMetadataProcessor.StartProcessingAsync()
        {
            // Each run gets a new random subdirectory, so the index being built never shares a
            // directory with the one searches are still using.
            var processor = mCurrentProcessor = new IndexedSearchProcessor(mFileSystem, mComponentDirectoryPath.GetRandomSubdirectoryPath());
            await  processor.StartProcessingAsync().ConfigureAwait(false);
        }

        async Task IAssetMetadataProcessor.ProcessAsync(IEnumerable<AssetMetadataData> metadataBatch)
        {
            await mCurrentProcessor.ProcessAsync(metadataBatch).ConfigureAwait(false);
        }

        async Task IAssetMetadataProcessor.EndProcessingAsync()
        {
            // IsEnabled turns true before the index is finalized.
            IsEnabled = true;
            await mCurrentProcessor.EndProcessingAsync().ConfigureAwait(false);
            // The swap is awaited, so this method finishes only after the old directory is
            // deleted and the new path is set.
            await ChangeCurrentIndexDirectoryPathAsync(mCurrentProcessor.IndexDirectoryPath).ConfigureAwait(false);
            mCurrentProcessor = null;
        }

        private async Task ChangeCurrentIndexDirectoryPathAsync(DirectoryPath indexDirectoryPath)
        {
            using (await mCurrentDirectoryLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The old index is deleted while the lock is held, so no search can be reading it
                // at that moment.
                await mFileSystem.DeleteDirectoryAsync(mCurrentIndexDirectoryPath).ConfigureAwait(false);
                mCurrentIndexDirectoryPath = indexDirectoryPath;
            }
        }
    }
}
