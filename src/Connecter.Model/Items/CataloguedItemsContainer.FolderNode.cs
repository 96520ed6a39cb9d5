namespace Connecter.Model.Items
{
    using System.Collections.Generic;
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
        /// Represents a physical tree folder.
        /// </summary>
        private class FolderNode
        {
            /// <summary>
            /// Represents the represented directory path.
            /// </summary>
            public readonly DirectoryPath DirectoryPath;

            /// <summary>
            /// Represents the items.
            /// </summary>
            private readonly List<IBaseItem> mItems;

            /// <summary>
            /// Represents the associated subfolders.
            /// </summary>
            public readonly List<FolderNode> mSubfolders;

            /// <summary>
            /// Initializes a new instance of the <see cref="FolderNode" /> class with the specified full path.
            /// </summary>
            /// <param name="fullPath">The full path.</param>
            /// <param name="parent">The parent.</param>
            public FolderNode(DirectoryPath fullPath, FolderNode parent = null)
            {
                // The path is fixed for the node's lifetime; moving a folder means cloning it to a
                // new path, never renaming it.
                DirectoryPath = fullPath;
                Parent = parent;

                mItems = new List<IBaseItem>();
                mSubfolders = new List<FolderNode>();

                // Passing a parent links both ways here; callers must not also call
                // AddSubfolder(FolderNode), or the node would appear twice in the parent's list.
                if (Parent != null)
                {
                    Parent.mSubfolders.Add(this);
                }
            }

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// A <see cref="DirectoryName" />.
            /// </value>
            public DirectoryName Name => DirectoryPath.Name;

            /// <summary>
            /// Gets the full path.
            /// </summary>
            /// <value>
            /// A <see cref="string" />.
            /// </value>
            public string FullPath => DirectoryPath.FullPath;

            /// <summary>
            /// Gets the parent.
            /// </summary>
            /// <value>
            /// A <see cref="FolderNode" />.
            /// </value>
            public FolderNode Parent { get; private set; }

            /// <summary>
            /// Gets the items.
            /// </summary>
            public IReadOnlyList<IBaseItem> Items => mItems;

            /// <summary>
            /// Gets the subfolders.
            /// </summary>
            public IReadOnlyList<FolderNode> Subfolders => mSubfolders;

            /// <summary>
            /// Determines whether the current tree has at least one item.
            /// </summary>
            /// <returns>True if the tree has at least one item; otherwise false.</returns>
            public bool HasItemsInTree()
            {
                // Short-circuits on the first non-empty folder, so it is cheaper than counting
                // every item in the tree.
                if (Items.Any())
                {
                    return true;
                }

                foreach (FolderNode subfolder in Subfolders)
                {
                    if (subfolder.HasItemsInTree())
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Gets all the items in tree.
            /// </summary>
            /// <returns>An <see cref="IEnumerable{IBaseItem}" />.</returns>
            public IEnumerable<IBaseItem> GetItemsInTree()
            {
                // Builds a new list eagerly, so the result stays valid after the lock is released,
                // unlike EnumerateItemsInTree.
                List<IBaseItem> result = new List<IBaseItem>(mItems);

                foreach (FolderNode subfolder in Subfolders)
                {
                    result.AddRange(subfolder.GetItemsInTree());
                }

                return result;
            }

            /// <summary>
            /// Enumerates the items in tree.
            /// </summary>
            /// <returns>An <see cref="IEnumerable{IBaseItem}" />.</returns>
            public IEnumerable<IBaseItem> EnumerateItemsInTree()
            {
                Queue<FolderNode> queue = new Queue<FolderNode>();
                queue.Enqueue(this);

                while (queue.IsNotEmpty())
                {
                    FolderNode currentFolder = queue.Dequeue();

                    foreach (var item in currentFolder.Items)
                    {
                        yield return item;
                    }

                    queue.EnqueueRange(currentFolder.Subfolders);
                }
            }

            /// <summary>
            /// Adds the subfolder with the specified path.
            /// </summary>
            /// <param name="fullPath">The full path.</param>
            /// <returns>A <see cref="FolderNode" />.</returns>
            public FolderNode AddSubfolder(string fullPath)
            {
                // Returns the existing child when its full path already matches, so repeated calls
                // for one path give the same node.
                FolderNode subfolder = Subfolders.FirstOrDefault(f => DirectoryUtils.EqualPaths(f.FullPath, fullPath));

                if (subfolder == null)
                {
                    DirectoryPath subfolderPath = DirectoryPath.Create(fullPath);
                    subfolder = new FolderNode(subfolderPath, this);
                }

                return subfolder;
            }

            /// <summary>
            /// Adds the specified subfolder to the current folder.
            /// </summary>
            /// <param name="newFolder">The new subfolder.</param>
            public void AddSubfolder(FolderNode newFolder)
            {
                // No duplicate check and no detach from any old parent; the caller must first
                // remove the node from its previous place.
                mSubfolders.Add(newFolder);
                newFolder.Parent = this;
            }

            /// <summary>
            /// Removes the specified subfolder from the current folder.
            /// </summary>
            /// <param name="folder">The folder to remove.</param>
            public void RemoveSubfolder(FolderNode folder)
            {
                mSubfolders.Remove(folder);
                // Clears the back reference so the detached node no longer points into this tree.
                folder.Parent = null;
            }

            /// <summary>
            /// Clears the subfolders.
            /// </summary>
            public void ClearSubfolders()
            {
                // We must set each subfolder's parent to null, to avoid holding a reference to this object.
                foreach (FolderNode subfolder in mSubfolders)
                {
                    subfolder.Parent = null;
                }

                mSubfolders.Clear();
            }

            /// <summary>
            /// Removes self from the parent, if any.
            /// </summary>
            public void RemoveFromParent()
            {
                if (Parent != null)
                {
                    Parent.RemoveSubfolder(this);
                }
            }

            /// <summary>
            /// Determines whether the specified item is contained in this folder.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns>True if the item is contained in this folder; otherwise, false.</returns>
            public bool Contains(IBaseItem item)
            {
                return mItems.Contains(item);
            }

            /// <summary>
            /// Adds the specified item.
            /// </summary>
            /// <param name="item">The item to add.</param>
            public void AddItem(IBaseItem item)
            {
                mItems.Add(item);
            }

            /// <summary>
            /// Adds the item if not contained.
            /// </summary>
            /// <param name="item">The item to add.</param>
            /// <returns>
            /// True if the item was added, false otherwise.
            /// </returns>
            public bool AddItemIfNotContained(IBaseItem item)
            {
                // List.Contains uses the item's equality, and each check is a linear scan of this
                // folder's items.
                if (mItems.Contains(item) == false)
                {
                    AddItem(item);
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Adds the specified items.
            /// </summary>
            /// <param name="items">The items to add.</param>
            public void AddItems(IEnumerable<IBaseItem> items)
            {
                foreach (IBaseItem item in items)
                {
                    AddItem(item);
                }
            }

            /// <summary>
            /// Adds the items.
            /// </summary>
            /// <param name="items">The items.</param>
            public void AddItemsIfNotContained(IEnumerable<IBaseItem> items)
            {
                foreach (IBaseItem item in items)
                {
                    AddItemIfNotContained(item);
                }
            }

            /// <summary>
            /// Removes the specified item.
            /// </summary>
            /// <param name="item">The item to remove.</param>
            /// <returns>True if the item was removed, false otherwise.</returns>
            public bool RemoveItem(IBaseItem item)
            {
                return mItems.Remove(item);
            }

            /// <summary>
            /// Removes the specified items.
            /// </summary>
            /// <param name="itemsToRemove">The items to remove.</param>
            /// <exception cref="System.ArgumentNullException"><paramref name="itemsToRemove" /> is a null reference.</exception>
            public void RemoveItems(List<IBaseItem> itemsToRemove)
            {
                // Removes the given items from this folder only; subfolders are not touched.
                mItems.RemoveRange(itemsToRemove);
            }

            /// <summary>
            /// Clears the items from the tree.
            /// </summary>
            public void ClearItemsFromTree()
            {
                // Only items are cleared; the subfolder nodes stay attached and empty.
                mItems.Clear();

                foreach (FolderNode subfolder in Subfolders)
                {
                    subfolder.ClearItemsFromTree();
                }
            }

            /// <summary>
            /// Transfers the items of the specified other folder into this folder,
            /// avoiding duplicate entries.
            /// </summary>
            /// <param name="folder">The folder.</param>
            public void TransferItemsFrom(FolderNode folder)
            {
                // Merges recursively; a subfolder with the same name is reused, and a missing one
                // is created under this folder's path.
                AddItemsIfNotContained(folder.Items);

                foreach (FolderNode otherFolderSubfolder in folder.Subfolders)
                {
                    FolderNode subfolder = Subfolders.FirstOrDefault(f => otherFolderSubfolder.Name == f.Name);

                    if (subfolder == null)
                    {
                        // The child path is built from this folder's path, so moved items land
                        // under the destination tree and not under the source path.
                        subfolder = AddSubfolder(DirectoryPath.GetChildDirectoryPath(otherFolderSubfolder.Name).FullPath);
                    }

                    subfolder.TransferItemsFrom(otherFolderSubfolder);
                }
            }

            /// <summary>
            /// Clones this instance to the specified new directory path.
            /// </summary>
            /// <param name="newPath">The new path.</param>
            /// <returns>A <see cref="FolderNode" />.</returns>
            public FolderNode Clone(DirectoryPath newPath)
            {
                // Creates a parentless node; the copy gets new nodes with new paths but the same
                // item references.
                FolderNode clone = new FolderNode(newPath);

                clone.AddItems(Items);

                foreach (FolderNode subfolder in Subfolders)
                {
                    // The cloned child is built without a parent, and this call then attaches it
                    // exactly once.
                    clone.AddSubfolder(subfolder.Clone(newPath.GetChildDirectoryPath(subfolder.Name)));
                }

                return clone;
            }
        }
    }
}
