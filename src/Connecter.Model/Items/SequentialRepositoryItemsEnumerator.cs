using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Lists a folder tree one folder after another on a single task, merging disk files with
    /// catalogued items and passing one batch per folder to the handler; the sequential
    /// counterpart of ParallelRepositoryItemsEnumerator, with the same filters and results.
    /// </summary>
    internal class SequentialRepositoryItemsEnumerator : IRepositoryItemsEnumerator
    {
        readonly IFileSystem mFileSystem;
        readonly IItemsFactory mItemsFactory;
        readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        readonly DirectoryPath mRepositoryPath;
        readonly RepositoryEnumerationOptions mOptions;
        readonly CancellationToken mCancellation;
        readonly Action<IEnumerable<IBaseItem>> mHandler;
        readonly RepositoryItemsEnumerationStatisticsCollector mStatisticsCollector;
        Dictionary<DirectoryPath, List<IBaseItem>> mCataloguedItemsMaps;

        public SequentialRepositoryItemsEnumerator(IFileSystem fileSystem, IItemsFactory itemsFactory, ICataloguedItemsContainer cataloguedItemsContainer, string repositoryFullPath, RepositoryEnumerationOptions options, CancellationToken cancellation, RepositoryItemsEnumerationStatisticsCollector statisticsCollector, Action<IEnumerable<IBaseItem>> handler)
        {
            mFileSystem = fileSystem;
            mItemsFactory = itemsFactory;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mRepositoryPath = DirectoryPath.Create(repositoryFullPath);
            mOptions = options;
            mCancellation = cancellation;
            mStatisticsCollector = statisticsCollector;
            mHandler = handler;
        }

        /// <summary>
        /// The statistics end call runs only on normal completion.
        /// </summary>
        public Task StartAsync()
        {
            return Task.Run(() =>
            {
                mStatisticsCollector.EnumerationStarted();

                if (mFileSystem.DirectoryExists(mRepositoryPath.FullPath))
                {
                    mCancellation.ThrowIfCancellationRequested();
                    EnumerateItems();
                }
                else
                {
                    // Only catalogued items are reported for a folder gone from disk.
                    Report(FilterItems(mCataloguedItemsContainer.GetItemsFromFolder(mRepositoryPath, mOptions.IncludeChildRepositories)));
                }

                mStatisticsCollector.EnumerationEnded();
            }, mCancellation);
        }

        void EnumerateItems()
        {
            mCataloguedItemsMaps = mCataloguedItemsContainer
                .GetItemsFromFolder(mRepositoryPath, mOptions.IncludeChildRepositories)
                .GroupBy(i => i.FilePath.DirectoryPath)
                .ToDictionary(g => g.Key, g => g.ToList());

            if (!mOptions.IncludeChildRepositories)
            {
                mStatisticsCollector.DirectoriesCount = 1;
                Report(FilterItems(GetRepositoryItems(mRepositoryPath)));
                return;
            }

            // The root always gets its files listed; excluded folders below it are not listed
            // but are still walked for deeper folders, as the parallel enumerator does.
            var directories = new Queue<string>();
            directories.Enqueue(mRepositoryPath.FullPath);
            var isRoot = true;

            while (directories.Count > 0)
            {
                mCancellation.ThrowIfCancellationRequested();
                var directory = directories.Dequeue();

                if (isRoot || mOptions.RepositoriesExcludeFilter.ContainsFolder(Path.GetFileName(directory)) == false)
                {
                    var items = GetRepositoryItems(DirectoryPath.Create(directory));
                    mHandler(items);
                    mStatisticsCollector.DirectoriesCount++;
                    mStatisticsCollector.FilesCount += items.Count();
                }

                try
                {
                    var subDirectories = isRoot
                        ? mFileSystem.EnumerateDirectories(directory, SearchOption.TopDirectoryOnly)
                        : mFileSystem.EnumerateDirectories(directory, mOptions.RepositoriesExcludeFilter, SearchOption.TopDirectoryOnly);

                    foreach (var subDirectory in subDirectories)
                        directories.Enqueue(subDirectory);
                }
                catch (Exception e)
                {
                    // Access, path-length and IO errors skip only the folder being read.
                    if (!(e is PathTooLongException || e is UnauthorizedAccessException || e is SecurityException || e is IOException))
                        throw;
                }

                isRoot = false;
            }

            // Catalogued items of folders never visited on disk are reported last.
            Report(FilterItems(mCataloguedItemsMaps.Values.SelectMany(v => v)));
        }

        void Report(IEnumerable<IBaseItem> items)
        {
            if (items.Any())
            {
                mHandler(items);
                mStatisticsCollector.FilesCount += items.Count();
            }
        }

        IEnumerable<IBaseItem> FilterItems(IEnumerable<IBaseItem> items)
        {
            return items.Where(i => mOptions.ItemsIncludeFilter.ContainsFile(i.FileName.Value)
                                    && mOptions.RepositoriesExcludeFilter.ContainsFolder(i.DirectoryPath.Name.Value) == false).ToArray();
        }

        /// <summary>
        /// Each folder's catalogued items are merged once and then dropped from the map.
        /// </summary>
        IEnumerable<IBaseItem> GetRepositoryItems(DirectoryPath repositoryPath)
        {
            var builder = new BaseItemsBuilder(mItemsFactory);

            List<IBaseItem> cataloguedItems;
            if (mCataloguedItemsMaps.TryGetValue(repositoryPath, out cataloguedItems))
            {
                mCataloguedItemsMaps.Remove(repositoryPath);
                builder.AddCataloguedItems(cataloguedItems.Where(i => mOptions.ItemsIncludeFilter.ContainsFile(i.FileName.Value)));
            }

            try
            {
                foreach (var file in mFileSystem.EnumerateFileInfos(repositoryPath.FullPath, mOptions.ItemsIncludeFilter, false, SearchOption.TopDirectoryOnly))
                    builder.AddFileInfo(file);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while enumerating directory {0}", repositoryPath.FullPath);
            }

            return builder.BuildBaseItems();
        }
    }
}
