using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;
using System.Drawing;
using Connecter.Model.BusinessObjects;
using System.Windows.Media;
using System.Threading;
using System.Diagnostics.Contracts;

namespace Connecter.Model
{
	/// <summary>
	/// Helpers layered on IRepositoriesManager.
	/// </summary>
	public static class IRepositoriesManagerExtensions
	{
		/// <summary>
		/// IMPORTANT: This must not be called when the UI is visible, because an Explorer window could lock some folder in a repository so we could not properly check.
		/// </summary>
		public static async Task<bool> HasCataloguedItemsInAnyRepositoryAsync(this IRepositoriesManager manager, IEnumerable<IRepository> repositories)
		{
			// Checks repositories one at a time in order and stops at the first that has
			// catalogued items, so later ones are never queried.
			foreach (IRepository repo in repositories)
			{
				// ConfigureAwait(false) lets each check continue off the UI thread; callers must
				// not touch UI objects after awaiting this.
				if (await manager.HasCataloguedItemsInRepositoryAsync(repo.DirectoryPath).ConfigureAwait(false))
					return true;
			}

			// An empty sequence gives false.
			return false;
		}
	}


    /// <summary>
    /// Code Contracts class for IRepositoriesManager. Method bodies only state preconditions and
    /// postconditions; the default return values are placeholders the rewriter never runs.
    /// </summary>
    internal abstract class IRepositoriesManagerContract : IRepositoriesManager
    {
        /// <summary>Requires !IsPathSupported(fullPath)</summary>
        public System.Threading.Tasks.Task<IRepository> AddNewRepositoryInFSAsync(DirectoryPath repositoryPath)
        {
            return default(System.Threading.Tasks.Task<IRepository>);
        }

        /// <summary>
        ///  Requires !string.IsNullOrWhiteSpace(fullPath) && Path.IsPathRooted(fullPath).
        /// </summary>
        public System.Threading.Tasks.Task<bool> ContainsPathAsync(DirectoryPath path)
        {
            // A DirectoryPath value that is empty violates the contract; callers must check
            // IsEmpty first.
            Contract.Requires(!path.Equals(DirectoryPath.Empty));

            return default(System.Threading.Tasks.Task<bool>);
        }

        /// <summary>
        ///  Requires !string.IsNullOrWhiteSpace(fullPath) && Path.IsPathRooted(fullPath).
        /// </summary>
        public bool ContainsPath(DirectoryPath path)
        {
            Contract.Requires(!path.Equals(DirectoryPath.Empty));

            return default(bool);
        }

        /// <summary>
        /// Requires a non-empty path; the returned repository is not described by this contract.
        /// </summary>
        public IRepository CreateDummyRepository(DirectoryPath path)
        {
            Contract.Requires(!path.Equals(DirectoryPath.Empty));

            return default(IRepository);
        }

        public System.Windows.Media.Color DefaultRepositoryColor
        {
            get
            {
                return default(System.Windows.Media.Color);
            }
        }

        /// <summary>
        /// fullPath must be normalized/full path with no relative elements.
        ///  Requires !fullPath.IsEmpty.
        /// </summary>
        public System.Threading.Tasks.Task<PathInfo> GetPathInfoAsync(DirectoryPath path)
        {
            // Only emptiness is checked here; the path must also already be normalized with no
            // relative elements, which callers must ensure.
            Contract.Requires(!path.Equals(DirectoryPath.Empty));

            return default(System.Threading.Tasks.Task<PathInfo>);
        }

        /// <summary>
        ///  true if fullPath is the cloud repository folder or any of its subfolders
        /// </summary>
        public bool IsPathSupported(string fullPath)
        {
            return default(bool);
        }

        /// <summary>
        /// true if any stored repository is a child (or the root itself) of the cloud repository. If false then
        /// the cloud repository was not used yet.
        /// </summary>
        public System.Threading.Tasks.Task<bool> HasCloudRepositoryAsync()
        {
            return default(System.Threading.Tasks.Task<bool>);
        }

        public System.Threading.Tasks.Task<bool> HasCataloguedItemsInRepositoryAsync(DirectoryPath path)
        {
            return default(System.Threading.Tasks.Task<bool>);
        }

        public System.Threading.Tasks.Task LoadRootRepositoriesAsync()
        {
            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        /// Retrieves the repositories that are marked with Starred.
        /// </summary>
        public System.Threading.Tasks.Task<IEnumerable<IRepository>> GetStarredRepositoriesAsync(
            System.Threading.CancellationToken cancellation)
        {
            // Implementations must never return a null task, so callers can await the result
            // without a null check.
            Contract.Ensures(Contract.Result<System.Threading.Tasks.Task<IEnumerable<IRepository>>>() != null);

            return default(System.Threading.Tasks.Task<IEnumerable<IRepository>>);
        }

        /// <summary>
        /// Retrieves the repositories that are marked with Hidden.
        /// </summary>
        public System.Threading.Tasks.Task<IEnumerable<DirectoryPath>> GetHiddenRepositoryPathsAsync(
            System.Threading.CancellationToken cancellation = default(System.Threading.CancellationToken))
        {
            // Never returns a null task; the cancellation token may be omitted and then defaults
            // to none.
            Contract.Ensures(Contract.Result<System.Threading.Tasks.Task<IEnumerable<DirectoryPath>>>() != null);

            return default(System.Threading.Tasks.Task<IEnumerable<DirectoryPath>>);
        }

        /// <summary>
        /// Search in statistical repoditory data and returns corresponding repository (if any).
        /// </summary>
        /// <param name="subscription">The subscription that manages the search.</param>
        public System.Threading.Tasks.Task<SupplyResults<IRepository>> SearchRepositoriesAsync(
            string searchString, Subscription<SupplyResults<IRepository>> subscription)
        {
            // Both null and empty search strings are rejected, but whitespace-only strings pass
            // this check.
            Contract.Requires(!string.IsNullOrEmpty(searchString));

            return default(System.Threading.Tasks.Task<SupplyResults<IRepository>>);
        }

        public System.Threading.Tasks.Task<IRepository> GetRepositoryAsync(DirectoryPath path)
        {
            return default(System.Threading.Tasks.Task<IRepository>);
        }

        /// <summary>
        ///  Requires options.AddsFilesNotInRepoInDatabase <=> options.ExcludedFilePaths != null.
        /// </summary>
        public System.Threading.Tasks.Task SyncRepositoryWithFSAsync(IRepository repository, RepositorySyncOptions options)
        {
            // Both sides must agree: when files not yet in the repository are added to the
            // database an exclusion list is required, and when they are not it must be null. For
            // example, adding with ExcludedFilePaths null breaks the contract.
            // RepositorySyncOptions is an enum of rescan depths here; the options class this
            // precondition reads (AddsFilesNotInRepoInDatabase, ExcludedFilePaths) exists nowhere.
            // Contract.Requires((options.AddsFilesNotInRepoInDatabase() == (options.ExcludedFilePaths != null)));

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires parent != null.
        /// </summary>
        public System.Threading.Tasks.Task LoadChildRepositoriesAsync(IRepository parent)
        {
            // Both overloads require a parent; the subpath in the second overload is not checked.
            Contract.Requires(parent != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires parent != null.
        /// </summary>
        public System.Threading.Tasks.Task LoadChildRepositoriesAsync(IRepository parent, string subpath)
        {
            Contract.Requires(parent != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        /// Relocate, merge and add return result objects instead of throwing, and their contracts
        /// state no preconditions, so implementations must handle null or empty arguments
        /// themselves.
        /// </summary>
        public System.Threading.Tasks.Task<RelocateRepositoryResult> RelocateRepositoryAsync(
            IRepository repository, DirectoryPath targetPath)
        {
            return default(System.Threading.Tasks.Task<RelocateRepositoryResult>);
        }

        public System.Threading.Tasks.Task<MergeRepositoriesResult> MergeRepositoriesAsync(
            IRepository repository, DirectoryPath targetRepositoryPath)
        {
            return default(System.Threading.Tasks.Task<MergeRepositoriesResult>);
        }

        public System.Threading.Tasks.Task<AddRootRepositoryResult> AddRootRepositoryAsync(DirectoryPath path)
        {
            return default(System.Threading.Tasks.Task<AddRootRepositoryResult>);
        }

        public System.Threading.Tasks.Task<AddRootRepositoryResult> AddCloudRepositoryAsync(DirectoryPath path)
        {
            return default(System.Threading.Tasks.Task<AddRootRepositoryResult>);
        }

        /// <summary>
        /// If no cloud repository is defined, returns DirectoryPath.Empty.
        /// </summary>
        public System.Threading.Tasks.Task<DirectoryPath> GetCloudRepositoryPathAsync()
        {
            // Callers must test the result with IsEmpty, since a missing cloud repository is
            // reported as DirectoryPath.Empty rather than null.
            return default(System.Threading.Tasks.Task<DirectoryPath>);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task<MoveRepositoryInFsResult> MoveRepositoryInFSAsync(
            IRepository repo, DirectoryPath newParentPath)
        {
            // Move and copy both require repo; newParentPath is not checked by the contract.
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task<MoveRepositoryInFsResult>);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task<CopyRepositoryInFsResult> CopyRepositoryInFSAsync(
            IRepository repo, DirectoryPath newParentPath, CopyRepositoryOptions options)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task<CopyRepositoryInFsResult>);
        }


        /// <summary>
        ///  Requires repo != null && !newName.IsEmpty.
        /// </summary>
        public System.Threading.Tasks.Task<RenameRepositoryInFSResult> RenameRepositoryInFSAsync(
            IRepository repo, DirectoryName newName)
        {
            // The summary lists repo != null and a non-empty newName, but no Contract.Requires
            // enforces them, so implementations receive unchecked arguments.
            return default(System.Threading.Tasks.Task<RenameRepositoryInFSResult>);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task DeleteRepositoryFromFSAsync(
            IRepository repo, bool moveToRecycleBin)
        {
            // moveToRecycleBin chooses the recycle bin over permanent deletion; only repo is
            // checked.
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task StarRepositoryAsync(IRepository repo)
        {
            // Star, unstar, hide and unhide each require a non-null repository and nothing else.
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task UnstarRepositoryAsync(IRepository repo)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task HideRepositoryAsync(IRepository repo)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task UnhideRepositoryAsync(IRepository repo)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task<bool> HasChildrenWithAssignedColorAsync(IRepository repo)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task<bool>);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task UpdateRepositoryColorAsync(IRepository repo, RepositoryColor color,
             bool clearColorsFromChildren)
        {
            // clearColorsFromChildren decides whether descendant colours are cleared along with
            // setting this one; HasChildrenWithAssignedColorAsync lets callers ask first.
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task RemoveColorFromRepositoryAsync(IRepository repo)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task EnableShowFilesInSubfoldersAsync(IRepository repo, bool applyOnChildren)
        {
            // applyOnChildren applies the setting to descendants too; the disable overload has no
            // such option.
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task DisableShowFilesInSubfoldersAsync(IRepository repo)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task RemoveRepositoryAsync(IRepository repo)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task AddOrUpdateAttributeAsync(IRepository repo, int attributeKey, string value,
            RepositoryAttributeUpdateOptions options)
        {
            // Options must be non-null as well as repo; attributeKey and value are not checked.
            Contract.Requires(repo != null);
            Contract.Requires(options != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task DeleteAttributeAsync(IRepository repo, int attributeKey)
        {
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task);
        }

        /// <summary>
        /// Requires repository is not the cloud repository.
        /// </summary>
        public System.Threading.Tasks.Task<ChangeStatusToCloudRepositoryResult> ChangeStatusToCloudRepositoryAsync(IRepository repository)
        {
            // Only a non-null check is enforced; the rule that repository is not already the cloud
            // repository falls to callers.
            Contract.Requires(repository != null);

            return default(System.Threading.Tasks.Task<ChangeStatusToCloudRepositoryResult>);
        }

        /// <summary>
        ///  Requires repo != null.
        /// </summary>
        public System.Threading.Tasks.Task<bool> HasChildrenWithAttributeAsync(IRepository repo, int attributeKey, bool directChildrenOnly)
        {
            // directChildrenOnly limits the search to immediate children instead of all
            // descendants.
            Contract.Requires(repo != null);

            return default(System.Threading.Tasks.Task<bool>);
        }
    }


}
