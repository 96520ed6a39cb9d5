/*
 * Lists the items of one repository folder, merging files found on disk with items already
 * catalogued for each folder, and passes them in batches to the handler given at construction.
 * StartAsync picks one of three paths. If the folder is gone, only catalogued items are reported.
 * Otherwise either the top folder alone is read, or a pool of directory walkers feeds folder paths
 * to a pool of file readers through a shared blocking collection. Each folder that is read removes
 * its entries from the catalogued map, so whatever remains at the end is reported in a last batch,
 * and the counts go to the statistics collector.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using sybelio.Diagnostics;
using Connecter.IO;

namespace Connecter.Model.Items
{
   internal class ParallelRepositoryItemsEnumerator : IRepositoryItemsEnumerator
   {
      /// <summary>
      /// Only stores its arguments and turns the path string into a DirectoryPath once; no file
      /// system access happens until StartAsync.
      /// </summary>
      public ParallelRepositoryItemsEnumerator(IFileSystem fileSystem, IItemsFactory itemsFactory, ICataloguedItemsContainer cataloguedItemsContainer, string repositoryFullPath, RepositoryEnumerationOptions options, CancellationToken cancellation, RepositoryItemsEnumerationStatisticsCollector statisticsCollector, Action<IEnumerable<IBaseItem>> handler)
      {
         mFileSystem = fileSystem;
         mItemsFactory = itemsFactory;
         mCataloguedItemsContainer = cataloguedItemsContainer;

         mRepositoryPath = DirectoryPath.Create(repositoryFullPath);

         mCancellation = cancellation;

         mStatisticsCollector = statisticsCollector;
         mHandler = handler;
         mOptions = options;
      }

      public Task StartAsync()
      {
         // The work runs on the thread pool, and passing mCancellation means a token already
         // cancelled before the task starts leaves it cancelled without running the body.
         return Task.Run( async () =>
         {
            mStatisticsCollector.EnumerationStarted();
            if (mFileSystem.DirectoryExists(mRepositoryPath.FullPath))
            {
               mCancellation.ThrowIfCancellationRequested();
               await EnumerateItemsAsync().ConfigureAwait(false);
            }
            else
            {
               // A repository folder absent on disk still has its catalogued items reported,
               // filtered the same way as disk results.
               OnRepositoryMissingInFS();
            }
            mStatisticsCollector.EnumerationEnded();
         }, mCancellation);
      }

      void OnRepositoryMissingInFS()
      {
         var filteredItems = FilterItems(mCataloguedItemsContainer.GetItemsFromFolder(mRepositoryPath, mOptions.IncludeChildRepositories));
         if (filteredItems.Any())
         {
            mHandler(filteredItems);
            mStatisticsCollector.FilesCount += filteredItems.Count();
         }
      }

      async Task EnumerateItemsAsync()
      {
         // The catalogued map must be built before enumerating, because GetRepositoryItems takes
         // each folder's entries out of it.
         if (mOptions.IncludeChildRepositories)
         {
            BuildCataloguedItemsMapForRepositoryAndSubrepositories();
            await EnumerateItemsForRepositoryAndSubrepositoriesAsync().ConfigureAwait(false);
         }
         else
         {
            BuildCataloguedItemsMapForRepositoryOnly();
            EnumerateItemsFromRepositoryOnly();
         }
      }

      void BuildCataloguedItemsMapForRepositoryOnly()
      {
         // ToList fixes the container's result into a list so the map holds a stable collection.
         var repositoryCataloguedItems = mCataloguedItemsContainer.GetItemsFromFolder(mRepositoryPath, false).ToList();
         mCataloguedItemsMaps = new ConcurrentDictionary<DirectoryPath, List<IBaseItem>>();
         mCataloguedItemsMaps.TryAdd(mRepositoryPath, repositoryCataloguedItems);
      }

      void BuildCataloguedItemsMapForRepositoryAndSubrepositories()
      {
         // Groups every catalogued item under the repository and its child folders by the item's
         // own directory path, so each folder read later can claim its entries with one lookup.
         mCataloguedItemsMaps = mCataloguedItemsContainer.GetItemsFromFolder(mRepositoryPath, true).ToConcurrentDictionaryOfList(i => i.FilePath.DirectoryPath);
      }

      void EnumerateItemsFromRepositoryOnly()
      {
         var items = GetRepositoryItems(mRepositoryPath);
         var filteredItems = FilterItems(items);

         // Only the top folder is read in this mode, hence a fixed count of one; no leftover pass
         // follows, since the map holds only this folder.
         mStatisticsCollector.DirectoriesCount = 1;
         if (filteredItems.Any())
         {
            mHandler(filteredItems);
            mStatisticsCollector.FilesCount += filteredItems.Count();
         }
      }

      /// <summary>
      /// One file reader and one directory walker per processor: on 8 processors, 16 tasks are
      /// started, and LongRunning asks the default scheduler for dedicated threads because readers
      /// block while waiting.
      /// </summary>
      static readonly int FileEnumeratorsCount = Environment.ProcessorCount;
      static readonly int DirectoryEnumeratorsCount = Environment.ProcessorCount;

      async Task EnumerateItemsForRepositoryAndSubrepositoriesAsync()
      {
         mCancellation.ThrowIfCancellationRequested();

         Action EnumerateFiles = null;
         Action<ConcurrentQueue<string>> EnumerateDirectories = null;
         BlockingCollection<string> fileDirectories = null;
         try
         {
            // Producer-consumer channel: the seeding code and the walkers add folder paths, and
            // file readers take them until CompleteAdding.
            fileDirectories = new BlockingCollection<string>();

            EnumerateFiles = () => FileEnumerator(fileDirectories);
            EnumerateDirectories = d => DirectoryEnumerator(d, fileDirectories);

            var fileTasks = new List<Task>();
            // Readers start before any path is added and block on the empty collection until work
            // arrives.
            for (int i = 0; i < FileEnumeratorsCount; i++)
            {
               var task = Task.Factory.StartNew(EnumerateFiles, mCancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default);
               fileTasks.Add(task);
            }
            // The first level is listed without the exclude filter and filtered by folder name
            // below, so the root and its direct children are queued before any walker runs.
            var subDirectories = mFileSystem.EnumerateDirectories(mRepositoryPath.FullPath, SearchOption.TopDirectoryOnly).ToArray();

            // The root is read for files but never enters the walkers' queue; its children seed
            // that queue instead.
            fileDirectories.Add(mRepositoryPath.FullPath);
            foreach (var subDirectory in subDirectories)
            {
               // Excluded top-level folders get no file listing and are not walked for deeper
               // folders.
               if (mOptions.RepositoriesExcludeFilter.ContainsFolder(Path.GetFileName(subDirectory)) == false)
               {
                  fileDirectories.Add(subDirectory);
               }
            }

            // The same non-excluded children seed the walkers' queue; each walker then adds deeper
            // folders to both the queue and the reader channel.
            var directories = new ConcurrentQueue<string>(subDirectories.Where(d => mOptions.RepositoriesExcludeFilter.ContainsFolder(Path.GetFileName(d)) == false));

            var directoryTasks = new List<Task>();
            for (int i = 0; i < DirectoryEnumeratorsCount; i++)
            {
               var task = Task.Factory.StartNew(()=>EnumerateDirectories(directories), mCancellation, TaskCreationOptions.LongRunning, TaskScheduler.Default);
               directoryTasks.Add(task);
            }

            // Walkers must all finish before CompleteAdding, since they add paths until they
            // return and Add after CompleteAdding throws.
            await Task.WhenAll(directoryTasks).ConfigureAwait(false);
            fileDirectories.CompleteAdding();//FileEnumerators are BlockingCollection.GetConsumingEnumerator, so they are stopping when
                                             //CompleteAdding is called and all items have been taken from the collection.
            await Task.WhenAll(fileTasks).ConfigureAwait(false);

            // What is still in the map belongs to folders no reader visited, for example
            // catalogued items whose folder no longer exists on disk; they are filtered and handed
            // over as one final batch.
            var allItems = FilterItems(mCataloguedItemsMaps.GetValues());

            if (allItems.Any())
            {
               mHandler(allItems);
               mStatisticsCollector.FilesCount += allItems.Count();
            }
         }
         finally
         {
            if (null != fileDirectories)
            {
               fileDirectories.Dispose();
            }
         }
      }

      IEnumerable<IBaseItem> FilterItems(IEnumerable<IBaseItem> items)
      {
         // ToArray runs the filter once, so the callers' Any and Count calls do not repeat it.
         var filteredItems = items
            .Where(i => ShouldIncludeItem(i)).ToArray();
         return filteredItems;
      }

      bool ShouldIncludeItem(IBaseItem item)
      {
         // An item passes when its file name matches the include filter and the name of its
         // immediate folder is not excluded; parent folder names are not checked.
         return
            mOptions.ItemsIncludeFilter.ContainsFile(item.FileName.Value)
            && mOptions.RepositoriesExcludeFilter.ContainsFolder(item.DirectoryPath.Name.Value) == false;
      }

      IEnumerable<IBaseItem> GetRepositoryItems(DirectoryPath repositoryPath)
      {
         // Merges one folder's catalogued entries with the files now on disk through
         // BaseItemsBuilder. TryRemove lets exactly one caller claim a folder's entries even with
         // readers running in parallel, and it is what leaves unvisited folders in the map for the
         // final pass.
         var builder = new BaseItemsBuilder(mItemsFactory);

         List<IBaseItem> cataloguedItems;
         if (mCataloguedItemsMaps.TryRemove(repositoryPath, out cataloguedItems))
         {
            // Catalogued entries get the same include filter as the disk listing; folder exclusion
            // is not applied at this point.
            var itemsToAdd = cataloguedItems.Where(i => mOptions.ItemsIncludeFilter.ContainsFile(i.FileName.Value));
            builder.AddCataloguedItems(itemsToAdd);
         }

         try
         {
            var filesFromFolder = mFileSystem.EnumerateFileInfos(repositoryPath.FullPath, mOptions.ItemsIncludeFilter, false, SearchOption.TopDirectoryOnly);
            foreach (var file in filesFromFolder)
            {
               builder.AddFileInfo(file);
            }
         }
         catch (Exception e)
         {
            // A failed disk listing is logged and swallowed, so the folder still yields its
            // catalogued items and the reader moves on to the next path.
            Log.Error(e, "Error while enumerating directory {0}", repositoryPath.FullPath);
         }
         return builder.BuildBaseItems();
      }

      void DirectoryEnumerator(ConcurrentQueue<string> queue, BlockingCollection<string> fileDirectories)
      {
         // A walker returns as soon as it finds the queue empty; folders enqueued later are taken
         // by the walkers still running, including the one that enqueued them.
         while (queue.Count > 0)
         {
            mCancellation.ThrowIfCancellationRequested();
            string directory = null;
            try
            {
               if (queue.TryDequeue(out directory))
               {
                  // Deeper levels pass the exclude filter to the file system call instead of
                  // checking names here, and each child goes both to the walk queue and to the
                  // reader channel.
                  var subDirectories = mFileSystem.EnumerateDirectories(directory, mOptions.RepositoriesExcludeFilter, SearchOption.TopDirectoryOnly);
                  foreach (var subDirectory in subDirectories)
                  {
                     mCancellation.ThrowIfCancellationRequested();
                     queue.Enqueue(subDirectory);
                     fileDirectories.Add(subDirectory);
                  }
               }
            }
            catch (Exception e)
            {
               // Folders that cannot be listed because of these errors are skipped together with
               // their subtrees; any other exception, cancellation included, ends this walker.
               if (e is PathTooLongException || e is UnauthorizedAccessException || e is SecurityException || e is IOException)
               {
                  continue;
               }
               throw;
            }
         }
      }

      void FileEnumerator(BlockingCollection<string> fileDirectories)
      {
         // Passing the token makes a blocked wait throw OperationCanceledException when
         // cancellation is requested.
         foreach (var directory in fileDirectories.GetConsumingEnumerable(mCancellation))
         {
            mCancellation.ThrowIfCancellationRequested();
            var repositoryItems = GetRepositoryItems(DirectoryPath.Create(directory));
            mCancellation.ThrowIfCancellationRequested();
            // The lock makes handler calls and counter updates from the parallel readers run one
            // at a time, so the handler never gets overlapping calls from here and the plain
            // integer counters are not updated concurrently.
            lock (mLock)
            {
               mHandler(repositoryItems);
               mStatisticsCollector.DirectoriesCount++;
               mStatisticsCollector.FilesCount += repositoryItems.Count();
            }
         }
      }

      readonly object mLock = new object();
      readonly IFileSystem mFileSystem;
      readonly IItemsFactory mItemsFactory;
      readonly ICataloguedItemsContainer mCataloguedItemsContainer;
      readonly DirectoryPath mRepositoryPath;
      readonly RepositoryEnumerationOptions mOptions;
      readonly CancellationToken mCancellation;

      readonly Action<IEnumerable<IBaseItem>> mHandler;

      /// <summary>
      /// Assigned by the build step rather than the constructor, then shared by all readers, which
      /// remove entries from it concurrently.
      /// </summary>
      ConcurrentDictionary<DirectoryPath, List<IBaseItem>> mCataloguedItemsMaps;
      readonly RepositoryItemsEnumerationStatisticsCollector mStatisticsCollector;
   }
}
