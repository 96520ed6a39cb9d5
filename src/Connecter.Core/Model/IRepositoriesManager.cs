/*
 * Declares the queries and commands for directory-backed repositories. Queries test paths and look
 * up repositories, starred or hidden entries, cloud repository state, and child colors or
 * attributes. Commands load root and child repositories, and add, remove, rename, move, copy,
 * relocate, merge and sync repositories against the file system. Other commands change the star,
 * hide, color, subfolder-display and attribute settings. Most operations return a Task, and many
 * return a typed result object.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Connecter.Model
{
    public interface IRepositoriesManager
    {
        #region Queries

        /// <summary>
        /// Takes a raw string path, unlike the other path queries, which take DirectoryPath.
        /// </summary>
        bool IsPathSupported(string fullPath);

        bool ContainsPath(DirectoryPath path);

        /// <summary>
        /// Task-returning counterpart of ContainsPath for the same DirectoryPath.
        /// </summary>
        Task<bool> ContainsPathAsync(DirectoryPath path);

        Task<PathInfo> GetPathInfoAsync(DirectoryPath path);

        Task<bool> HasCataloguedItemsInRepositoryAsync(DirectoryPath path);

        Task<bool> HasCloudRepositoryAsync();

        Task<bool> HasChildrenWithAssignedColorAsync(IRepository repository);

        Task<bool> HasChildrenWithAttributeAsync(IRepository repository, int attribute, bool directChildrenOnly);

        IRepository CreateDummyRepository(DirectoryPath path);

        #endregion Queries

        #region Commands

        #region Root Repositories

        Task LoadRootRepositoriesAsync();

        /// <summary>
        /// cancellation defaults to an uncancellable token, so callers may omit it;
        /// GetHiddenRepositoryPathsAsync follows the same pattern.
        /// </summary>
        Task<IEnumerable<IRepository>> GetStarredRepositoriesAsync( System.Threading.CancellationToken cancellation = default(System.Threading.CancellationToken) );

        Task<IEnumerable<DirectoryPath>> GetHiddenRepositoryPathsAsync( System.Threading.CancellationToken cancellation = default(System.Threading.CancellationToken) );

        /// <summary>
        /// Takes a Subscription over the same SupplyResults type it returns.
        /// </summary>
        Task<SupplyResults<IRepository>> SearchRepositoriesAsync( string searchString, Subscription<SupplyResults<IRepository>> subscription );

        Task<IRepository> GetRepositoryAsync(DirectoryPath path);

        Task<DirectoryPath> GetCloudRepositoryPathAsync();

        #endregion Root Repositories

        /// <summary>
        /// A System.Windows.Media Color, the WPF color type.
        /// </summary>
        Color DefaultRepositoryColor { get; }

        #region Child Repositories

        Task LoadChildRepositoriesAsync(IRepository repository);

        /// <summary>
        /// Overload that also takes a subpath string beside the repository.
        /// </summary>
        Task LoadChildRepositoriesAsync(IRepository repository, string subpath);

        #endregion Child Repositories

        #region Add

        Task<AddRootRepositoryResult> AddRootRepositoryAsync(DirectoryPath path);

        Task<AddRootRepositoryResult> AddCloudRepositoryAsync(DirectoryPath path);

        Task<ChangeStatusToCloudRepositoryResult> ChangeStatusToCloudRepositoryAsync(IRepository repository);

        /// <summary>
        /// Unlike DeleteRepositoryFromFSAsync, takes no moveToRecycleBin flag and carries no FS
        /// suffix.
        /// </summary>
        Task RemoveRepositoryAsync(IRepository repository);

        Task<IRepository> AddNewRepositoryInFSAsync(DirectoryPath path);

        #endregion Add

        #region Remove

        /// <summary>
        /// The caller passes moveToRecycleBin;
        /// IRepositoriesApplicationService.DeleteRepositoriesFromFSAsync takes the same flag for
        /// many repositories.
        /// </summary>
        Task DeleteRepositoryFromFSAsync(IRepository repository, bool moveToRecycleBin);

        #endregion Remove

        #region Rename And Move

        Task<RenameRepositoryInFSResult> RenameRepositoryInFSAsync(IRepository repository, DirectoryName newName);

        Task<MoveRepositoryInFsResult> MoveRepositoryInFSAsync(IRepository repository, DirectoryPath newParentPath);

        #endregion Rename And Move

        #region Copy

        Task<CopyRepositoryInFsResult> CopyRepositoryInFSAsync(IRepository repository, DirectoryPath newParentPath, CopyRepositoryOptions options);

        #endregion Copy

        Task SyncRepositoryWithFSAsync(IRepository repository, RepositorySyncOptions options);

        Task<RelocateRepositoryResult> RelocateRepositoryAsync(IRepository repository, DirectoryPath newPath);

        Task<MergeRepositoriesResult> MergeRepositoriesAsync(IRepository repository, DirectoryPath targetRepositoryPath);

        Task StarRepositoryAsync(IRepository repository);

        Task UnstarRepositoryAsync(IRepository repository);

        Task HideRepositoryAsync(IRepository repository);

        Task UnhideRepositoryAsync(IRepository repository);

        /// <summary>
        /// clearColorsFromChildren is passed together with the new RepositoryColor.
        /// </summary>
        Task UpdateRepositoryColorAsync(IRepository repository, RepositoryColor color, bool clearColorsFromChildren);

        /// <summary>
        /// applyOnChildren has no counterpart on DisableShowFilesInSubfoldersAsync, which takes
        /// only the repository.
        /// </summary>
        Task EnableShowFilesInSubfoldersAsync(IRepository repository, bool applyOnChildren);

        Task DisableShowFilesInSubfoldersAsync(IRepository repository);

        /// <summary>
        /// Attributes are keyed by int, and DeleteAttributeAsync removes by the same key; options
        /// defaults to RepositoryAttributeUpdateOptions.None.
        /// </summary>
        Task AddOrUpdateAttributeAsync(IRepository repository, int attributeKey, string value, RepositoryAttributeUpdateOptions options = RepositoryAttributeUpdateOptions.None);

        Task DeleteAttributeAsync(IRepository repository, int attributeKey);

        #endregion Commands
    }
}
