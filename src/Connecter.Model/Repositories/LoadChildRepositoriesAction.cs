/*
 * Builds the child repository list of one repository proxy by combining the subdirectories found
 * on disk with directories that only the catalogue still knows about. Execute runs the steps in a
 * fixed order. First it collects the directories of catalogued items below the repository, then
 * runs the proxy's file-system checks. Next it adds a child for each new non-system top-level
 * subdirectory, and finally adds children for catalogued paths that are still not loaded.
 * Attributes, grouped by directory path, are applied to each newly created child, and entries for
 * children that already exist are dropped from the dictionary.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Connecter.Model.Repositories
{
    internal class LoadChildRepositoriesAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoryFactory mRepositoryFactory;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly RepositoryProxy mRepositoryProxy;
        /// <summary>
        /// Directories at any depth below the repository that hold catalogued items; filled by
        /// LoadChildRepositoryPathsWithCataloguedItems and read by
        /// LoadMissingRepositoriesFromCataloguedItems.
        /// </summary>
        private readonly HashSet<DirectoryPath> mChildRepositoryPathsWithCataloguedItems;
        /// <summary>
        /// Attributes grouped by directory path; entries are removed for existing children and
        /// applied to new ones.
        /// </summary>
        private readonly Dictionary<DirectoryPath, List<RepositoryAttribute>> mAttributesDictionary;

        public LoadChildRepositoriesAction(
            IFileSystem fileSystem,
            IRepositoryFactory repositoryFactory,
            ICataloguedItemsContainer cataloguedItemsContainer,
            RepositoryProxy repositoryProxy,
            IEnumerable<RepositoryAttribute> attributes
            )
        {
            mFileSystem = fileSystem;
            mRepositoryFactory = repositoryFactory;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mRepositoryProxy = repositoryProxy;
            mAttributesDictionary = attributes.ToDictionaryOfList(a => a.GetDirectoryPath());
            mChildRepositoryPathsWithCataloguedItems = new HashSet<DirectoryPath>();
        }

        private RepositoryLoadOptions RepositoryLoadOptions
        {
            // Children are created with no load options.
            get { return RepositoryLoadOptions.None; }
        }

        public void Execute()
        {
            LoadChildRepositoryPathsWithCataloguedItems();
            mRepositoryProxy.PerformFSPropertiesChecks();
            LoadChildrenFromFS();
            // Runs after the disk scan so that IsChildForRepositoryPathAlreadyLoaded already sees
            // children created from disk, and only paths absent there are added as missing.
            LoadMissingRepositoriesFromCataloguedItems();
            ProcessUnassignedAttributes();
        }

        private void LoadChildRepositoryPathsWithCataloguedItems()
        {
            IEnumerable<IBaseItem> childItems = mCataloguedItemsContainer.GetItemsFromFolder(mRepositoryProxy.DirectoryPath, includeSubfolders: true);
            foreach (var item in childItems)
            {
                // Items lying directly in the repository's own directory are skipped; for
                // repository /a, item /a/f is ignored while item /a/b/c/g records /a/b/c.
                if (item.FilePath.IsNotFromDirectory(mRepositoryProxy.DirectoryPath))
                {
                    mChildRepositoryPathsWithCataloguedItems.Add(item.FilePath.DirectoryPath);
                }
            }
        }

        private void LoadChildrenFromFS()
        {
            // A repository missing on disk has no subdirectories to enumerate; its children can
            // still come from catalogued items in the next step.
            if (mRepositoryProxy.IsMissingInFS)
            {
                return;
            }
            IEnumerable<IDirectoryInfo> directoryInfos = mFileSystem.EnumerateDirectories(mRepositoryProxy.DirectoryPath.FullPath, SearchOption.TopDirectoryOnly).Select(mFileSystem.GetDirectoryInfo);
            foreach (var directoryInfo in directoryInfos)
            {
                // Directories carrying the System attribute never become children.
                if (!directoryInfo.Attributes.HasFlag(FileAttributes.System))
                {
                    DirectoryPath childRepoPath = mRepositoryProxy.DirectoryPath.GetChildDirectoryPath(directoryInfo.Name);
                    if (mRepositoryProxy.ContainsChild(childRepoPath))
                    {
                        // The child already exists, so its attribute entry is dropped and is not
                        // applied to any newly created child.
                        mAttributesDictionary.Remove(childRepoPath);
                    }
                    else
                    {
                        CreateAndAddChildRepository(childRepoPath);
                    }
                }
            }
        }

        private void LoadMissingRepositoriesFromCataloguedItems()
        {
            if (mChildRepositoryPathsWithCataloguedItems.IsEmpty())
            {
                return;
            }
            var missingRepoPaths = mChildRepositoryPathsWithCataloguedItems
                .Where(p => !mRepositoryProxy.IsChildForRepositoryPathAlreadyLoaded(p));

            foreach (var path in missingRepoPaths)
            {
                // A deeper path is reduced to this repository's direct child: for repository /a,
                // catalogued /a/b/c gives child /a/b, while /a/b stays as is.
                DirectoryPath childRepoPath = path.IsDirectSubdirectoryOf(mRepositoryProxy.DirectoryPath) ? path : path.GetDirectChildPathOf(mRepositoryProxy.DirectoryPath);
                if (!mRepositoryProxy.ContainsChild(path))
                {
                    Repository repository = CreateAndAddChildRepository(childRepoPath);
                    // Created from the catalogue alone, so it is flagged as not present on disk.
                    repository.IsMissingInFS = true;
                }
            }
        }

        private void ProcessUnassignedAttributes()
        {
        }

        /// <summary>
        /// Gets the repository from the factory with the fixed load options, applies the attributes
        /// matching its path via SetValues, and attaches it to the proxy.
        /// </summary>
        private Repository CreateAndAddChildRepository(DirectoryPath childRepoPath)
        {
            Repository repository = mRepositoryFactory.GetOrCreateRepository(childRepoPath, RepositoryLoadOptions);
            mAttributesDictionary.SetValues(repository);
            mRepositoryProxy.AddChild(repository);
            return repository;
        }
    }
}
