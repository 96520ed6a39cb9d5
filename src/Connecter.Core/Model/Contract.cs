/*
 * Defines the result and option objects passed to and returned from item operations, most of them
 * set once in a constructor and read-only afterward. It also holds an abstract IItemsManager
 * implementation whose every member returns null, a result naming a conflicting repository, and
 * flag tests for ItemsSupplyType. ItemCommandResult decides success purely from whether an
 * exception was recorded. ItemPathInfo is the one type here whose flags callers fill in after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.IO;

namespace Connecter.Model
{


    /// <summary>
    /// Outcome of a command applied to one item; the constructor is private, so instances come only
    /// from the two factories and do not change afterward.
    /// </summary>
    public sealed class ItemCommandResult
    {

        public static ItemCommandResult SuccessfulFor(IBaseItem item)
            => new ItemCommandResult(item, null);

        /// <summary>
        /// Passing a null ex produces a result that reports IsSuccessful, because success is
        /// defined solely by Exception being null.
        /// </summary>
        public static ItemCommandResult FailedFor(IBaseItem item, Exception ex)
            => new ItemCommandResult(item, ex);

        public IBaseItem Item { get; private set; }

        public Exception Exception { get; private set; }

        public bool IsSuccessful
            => Exception == null;

        public bool HasFailed
            => !IsSuccessful;

        private ItemCommandResult(IBaseItem item, Exception ex)
        {
            Item = item;
            Exception = ex;
        }
    }


    /// <summary>
    /// FilePath is fixed by the constructor, while the three flags start as false and are assigned
    /// by callers afterward.
    /// </summary>
    public sealed class ItemPathInfo
    {

        public FilePath FilePath { get; private set; }

        public bool IsContained { get; set; }

        public bool IsCatalogued { get; set; }

        public bool ExistsInFS { get; set; }

        public ItemPathInfo(FilePath filePath)
        {
            FilePath = filePath;
        }

    }


    public sealed class TagItemsResult
    {
        /// <summary>
        /// Both sequences are empty rather than null, so callers can enumerate Items and
        /// AffectedTagsInHierarchy without null checks.
        /// </summary>
        public static TagItemsResult EmptyFor(ITag tag)
            => new TagItemsResult(
                tag,
                Enumerable.Empty<IBaseItem>(),
                Enumerable.Empty<TagItemsChange>()
            );

        public ITag Tag { get; private set; }

        public IEnumerable<IBaseItem> Items { get; private set; }

        public IEnumerable<TagItemsChange> AffectedTagsInHierarchy { get; private set; }

        /// <summary>
        /// The sequences are stored as given, not copied, so a lazy query passed in is evaluated
        /// again each time it is enumerated.
        /// </summary>
        public TagItemsResult(ITag tag, IEnumerable<IBaseItem> items, IEnumerable<TagItemsChange> affectedTagsInHierarchy)
        {
            Tag = tag;
            Items = items;
            AffectedTagsInHierarchy = affectedTagsInHierarchy;
        }

    }

    public sealed class RepositoryEnumerationOptions
    {

        public readonly bool IncludeChildRepositories;

        public readonly FilesFilter ItemsIncludeFilter;

        public readonly FilesFilter RepositoriesExcludeFilter;

        /// <summary>
        /// itemsFilter is stored as ItemsIncludeFilter and repositoriesFilter as
        /// RepositoriesExcludeFilter; all three fields are readonly after this.
        /// </summary>
        public RepositoryEnumerationOptions(
            bool includeChildRepositories,
            FilesFilter itemsFilter,
            FilesFilter repositoriesFilter
        )
        {
            IncludeChildRepositories = includeChildRepositories;
            ItemsIncludeFilter = itemsFilter;
            RepositoriesExcludeFilter = repositoriesFilter;
        }


    }

    public sealed class CopyItemToRepositoryOptions
    {
        public bool CopyCataloguedData { get; private set; }

        public FileExistsStrategy FileExistsStrategy { get; private set; }

        /// <summary>
        /// Both settings are fixed here and read-only afterward.
        /// </summary>
        public CopyItemToRepositoryOptions(bool copyCataloguedData, FileExistsStrategy fileExistsStrategy)
        {
            CopyCataloguedData = copyCataloguedData;
            FileExistsStrategy = fileExistsStrategy;
        }
    }

    public sealed class MoveItemToRepositoryOptions
    {
        public FileExistsStrategy FileExistsStrategy { get; private set; }

        public MoveItemToRepositoryOptions(FileExistsStrategy fileExistsStrategy)
        {
            FileExistsStrategy = fileExistsStrategy;
        }
    }

    /// <summary>
    /// Implements every IItemsManager member with a body that does no work: each Task-returning
    /// method returns a null reference and each IBaseItem lookup returns null, with no fields or
    /// state.
    /// </summary>
    internal abstract class IItemsManagerContract : IItemsManager
    {
        public Task LoadCataloguedItemsAsync()
        {
            return null;
        }

        public Task<ItemPathInfo> GetItemPathInfoAsync(FilePath filePath)
        {
            return null;
        }

        public Task<IBaseItem> GetItemByIDAsync(long id)
        {
            return null;
        }

        public Task<IBaseItem> GetItemByGuidAsync(Guid guid)
        {
            return null;
        }

        /// <summary>
        /// Both GetItemFor overloads return null for any input.
        /// </summary>
        public IBaseItem GetItemFor(FilePath filename)
        {
            return null;
        }

        public IBaseItem GetItemFor(IFileInfo fileInfo)
        {
            return null;
        }

        public Task EnumerateItemsFromRepositoryAsync(DirectoryPath repositoryPath, RepositoryEnumerationOptions options, CancellationToken cancelation, Action<IEnumerable<IBaseItem>> handler)
        {
            return null;
        }

        public Task CatalogueItemAsync(IBaseItem item)
        {
            return null;
        }

        public Task RelocateItemAsync(IBaseItem item, FilePath newItemPath)
        {
            return null;
        }

        public Task MergeItemsAsync(IBaseItem item, FilePath targetItemPath)
        {
            return null;
        }

        public Task RateItemAsync(IBaseItem item, ItemRating rating)
        {
            return null;
        }

        public Task<IEnumerable<ItemCommandResult>> StarItemsAsync(IEnumerable<IBaseItem> items)
        {
            return null;
        }

        public Task<IEnumerable<ItemCommandResult>> UnstarItemsAsync(IEnumerable<IBaseItem> items)
        {
            return null;
        }

        public Task<IEnumerable<ItemCommandResult>> HideItemsAsync(IEnumerable<IBaseItem> items)
        {
            return null;
        }

        public Task<IEnumerable<ItemCommandResult>> UnhideItemsAsync(IEnumerable<IBaseItem> items)
        {
            return null;
        }

        public Task RenameItemInFSAsync(IBaseItem item, FileName newName)
        {
            return null;
        }

        public Task DeleteItemFromFSAsync(IBaseItem item, bool moveToRecycleBin)
        {
            return null;
        }

        public Task<ItemResult> MoveItemToRepositoryInFSAsync(IBaseItem item, DirectoryPath repositoryPath, MoveItemToRepositoryOptions options)
        {
            return null;
        }

        public Task<ItemResult> CopyItemToRepositoryInFSAsync(IBaseItem item, DirectoryPath repositoryPath, CopyItemToRepositoryOptions options)
        {
            return null;
        }

        public Task UncatalogueAllMissingItemsAsync()
        {
            return null;
        }

        public Task UncatalogueItemsAsync(IEnumerable<IBaseItem> items)
        {
            return null;
        }

        public Task SetItemDescriptionAsync(IBaseItem item, string description)
        {
            return null;
        }

        public Task<TagItemsResult> TagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            return null;
        }

        public Task UpdateFileFormatDataAsync(IBaseItem item, CancellationToken cancellation)
        {
            return null;
        }

        public Task UntagItemFromAllTagsAsync(IBaseItem item)
        {
            return null;
        }

        public Task UntagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            return null;
        }

        public Task UpdateFileDescriptionAsync(IBaseItem item, CancellationToken cancellation)
        {
            return null;
        }
    }

    public class ChangeRepositoryPathResult
    {
        public IRepository ConflictingRepository { get; private set; }

        /// <summary>
        /// The conflicting repository is fixed at construction and read-only afterward.
        /// </summary>
        public ChangeRepositoryPathResult(IRepository conflictingRepository)
        {
            ConflictingRepository = conflictingRepository;
        }
    }

    public static class ItemsSupplyTypeExtensions
    {
        public static bool IsRepositoryMode(this ItemsSupplyType mode)
        {
            // HasFlag is called on Repository with mode as the argument, so the result is true
            // when every bit set in mode is also set in Repository; a mode of zero returns true.
            return ItemsSupplyType.Repository.HasFlag(mode);
        }

        public static bool IsSearchMode(this ItemsSupplyType mode)
        {
            // The same subset test against Search: true when all of mode's bits lie within Search,
            // including a zero mode.
            return ItemsSupplyType.Search.HasFlag(mode);
        }
    }
}
