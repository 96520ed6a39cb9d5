namespace Connecter.Model.Items
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;

    using sybelio.IO;

    /// <summary>
    /// Represents a container of catalogued items.
    /// </summary>
    internal partial class CataloguedItemsContainer
    {
        /// <summary>
        /// Represents the whole container as a file system.
        /// </summary>
        private class ItemsFileSystem
        {
            /// <summary>
            /// Represents the roots.
            /// </summary>
            private readonly List<FolderNode> mRoots;

            /// <summary>
            /// Initializes a new instance of the <see cref="ItemsFileSystem" /> class.
            /// </summary>
            public ItemsFileSystem()
            {
                // Roots are kept in a plain list and looked up by a linear scan with
                // path-equality, so lookups cost grow with the number of roots.
                mRoots = new List<FolderNode>();
            }

            /// <summary>
            /// Gets the root folders.
            /// </summary>
            /// <value>
            /// A <see cref="FolderNode" /> read-only collection.
            /// </value>
            public IEnumerable<FolderNode> RootFolders => mRoots;

            /// <summary>
            /// Enumerates the items.
            /// </summary>
            /// <returns>
            /// An <see cref="IEnumerable{IBaseItem}" />.
            /// </returns>
            public IEnumerable<IBaseItem> EnumerateItems()
            {
                // Breadth-first walk seeded with every root; items are yielded lazily, so the tree
                // must not change while a caller is still enumerating.
                Queue<FolderNode> queue = new Queue<FolderNode>(mRoots);

                while (queue.IsNotEmpty())
                {
                    FolderNode currentFolder = queue.Dequeue();

                    foreach (var item in currentFolder.Items)
                    {
                        yield return item;
                    }

                    // Subfolders are queued only after the folder's own items are yielded, so
                    // shallower items always come before deeper ones.
                    queue.EnqueueRange(currentFolder.Subfolders);
                }
            }

            /// <summary>
            /// Gets the folder with the specified path, if any.
            /// </summary>
            /// <param name="folderPath">The folder path.</param>
            /// <returns>A <see cref="FolderNode" />, if any; otherwise null.</returns>
            public FolderNode GetFolder(DirectoryPath folderPath)
            {
                return FindFolderCore(folderPath);
            }

            /// <summary>
            /// Gets or adds the folder with the specified path.
            /// </summary>
            /// <param name="folderPath">The folder path.</param>
            /// <returns>A <see cref="FolderNode" />.</returns>
            public FolderNode GetOrAddFolder(DirectoryPath folderPath)
            {
                // Lookup first so an existing folder is reused; adding blindly would create a
                // second node for the same path.
                FolderNode folder = FindFolderCore(folderPath);

                if (folder == null)
                {
                    folder = AddFolderCore(folderPath);
                }

                return folder;
            }

            /// <summary>
            /// Adds a new root <see cref="FolderNode" /> to the file system.
            /// </summary>
            /// <param name="newFolder">The new root folder.</param>
            public void AddRootFolder(FolderNode newFolder)
            {
                mRoots.Add(newFolder);
            }

            /// <summary>
            /// Adds a new <see cref="FolderNode" /> to the file system.
            /// </summary>
            /// <param name="newFolder">The new folder.</param>
            public void AddNewFolder(FolderNode newFolder)
            {
                // A root path has no parent, so it goes straight into the root list; no check is
                // made for an existing root with the same path.
                if (newFolder.DirectoryPath.IsRoot)
                {
                    mRoots.Add(newFolder);
                    return;
                }

                DirectoryPath parentPath = newFolder.DirectoryPath.Parent;

                // Creates any missing ancestors first, so the new folder always ends up attached
                // to a complete chain back to a root.
                FolderNode parentFolder = GetOrAddFolder(parentPath);

                parentFolder.AddSubfolder(newFolder);
            }

            /// <summary>
            /// Removes the root folder from the containing collection.
            /// </summary>
            /// <param name="folder">The root folder to remove.</param>
            public void RemoveRootFolder(FolderNode folder)
            {
                mRoots.Remove(folder);
            }

            /// <summary>
            /// Adds the folder with the specified path.
            /// </summary>
            /// <param name="folderPath">The folder path.</param>
            /// <returns>A <see cref="FolderNode" />.</returns>
            private FolderNode AddFolderCore(DirectoryPath folderPath)
            {
                // The first segment is the root and each later segment is one level deeper; an
                // empty segment list would throw on the next line.
                List<string> pathSegments = folderPath.GetDirectoryNamesInPath();

                // This returns a (possibly new) root folder.
                string rootSegment = pathSegments[0];
                // The root segment is looked up with path equality, while deeper segments below
                // are matched by name equality.
                FolderNode currentFolder = GetOrAddRoot(rootSegment);

                if (pathSegments.Count == 1)
                {
                    return currentFolder;
                }

                FolderNode folder = currentFolder;

                // This returns (possibly new) subfolders.
                string currentDirectory = rootSegment;
                for (int index = 1; index < pathSegments.Count; index++)
                {
                    string name = pathSegments[index];

                    // Builds the full path one segment at a time, for example root "C:\" then
                    // "C:\a" then "C:\a\b", so each new node gets its own full path.
                    currentDirectory = Path.Combine(currentDirectory, name);

                    FolderNode subfolder =
                        folder.Subfolders.FirstOrDefault(r => r.Name.Equals(name));

                    if (subfolder == null)
                    {
                        // This overload also searches by full path and, when it creates a node,
                        // attaches it to this folder through the constructor.
                        subfolder = folder.AddSubfolder(currentDirectory);
                    }

                    folder = subfolder;
                }

                return folder;
            }

            /// <summary>
            /// Finds the root with the specified name, if any.
            /// </summary>
            /// <param name="fullPath">The full path.</param>
            /// <returns>A <see cref="FolderNode" />, if any; otherwise null.</returns>
            private FolderNode FindRoot(string fullPath)
            {
                // Matching uses DirectoryUtils.EqualPaths rather than string equality, so a root
                // is found whatever comparison rules that helper applies to paths.
                return mRoots.FirstOrDefault(r => DirectoryUtils.EqualPaths(r.FullPath, fullPath));
            }

            /// <summary>
            /// Gets or adds a root with the specified name.
            /// </summary>
            /// <param name="fullPath">The full path.</param>
            /// <returns>A <see cref="FolderNode" />.</returns>
            private FolderNode GetOrAddRoot(string fullPath)
            {
                FolderNode root = FindRoot(fullPath);

                if (root == null)
                {
                    DirectoryPath rootPath = DirectoryPath.Create(fullPath);
                    root = new FolderNode(rootPath);
                    mRoots.Add(root);
                }

                return root;
            }

            /// <summary>
            /// Finds the folder with the specified path, if any.
            /// </summary>
            /// <param name="folderFullPath">The folder full path.</param>
            /// <returns>A <see cref="FolderNode" />, if any; otherwise null.</returns>
            private FolderNode FindFolderCore(DirectoryPath folderFullPath)
            {
                // Walks the same segment chain as AddFolderCore but never creates nodes; the first
                // missing segment gives null.
                List<string> pathSegments = folderFullPath.GetDirectoryNamesInPath();

                string rootSegment = pathSegments[0];
                FolderNode folder = FindRoot(rootSegment);

                if (folder == null)
                {
                    return null;
                }

                if (pathSegments.Count == 1)
                {
                    return folder;
                }

                FolderNode currentFolder = folder;

                for (int index = 1; index < pathSegments.Count; index++)
                {
                    string name = pathSegments[index];

                    // The lambda reads the loop variable name, which is declared inside the loop,
                    // so each pass compares against that pass's segment.
                    currentFolder = currentFolder.Subfolders.FirstOrDefault(r => r.Name.Equals(name));

                    if (currentFolder == null)
                    {
                        return null;
                    }
                }

                return currentFolder;
            }
        }
    }
}
