namespace Connecter.Model.Items
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Threading;

    using Connecter.IO;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Repositories;

    /// <summary>
    /// Represents a container of catalogued items.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ICataloguedItemsContainer))]
    internal partial class CataloguedItemsContainer : ICataloguedItemsContainer
    {
        /// <summary>
        /// Represents the lock.
        /// </summary>
        private readonly ReaderWriterLockSlim mLock;

        /// <summary>
        /// Represents the items file system.
        /// </summary>
        private ItemsFileSystem mItemsFileSystem;

        /// <summary>
        /// Initializes a new instance of the <see cref="CataloguedItemsContainer" /> class.
        /// </summary>
        public CataloguedItemsContainer()
        {
            // Recursion is allowed because the repository move handler takes a write lock while
            // still holding the upgradeable read lock.
            mLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

            mItemsFileSystem = new ItemsFileSystem();

            // The container is a shared part, so these handlers are registered once for the
            // process and stay registered for its lifetime.
            MessageBus.RegisterEventHandler<ItemFullPathChanged>(
                OnItemFullPathChangedDomainEventHandler);

            MessageBus.RegisterEventHandler<ItemIsCataloguedChanged>(
                OnItemIsCataloguedChangedDomainEventHandler);

            MessageBus.RegisterEventHandler<RepositoryFullPathChanged>(
                OnRepositoryFullPathChangedDomainEventHandler);
        }

        /// <summary>
        /// Gets a value indicating whether the items are loaded.
        /// </summary>
        public bool AreItemsLoaded { get; private set; }

        /// <summary>
        /// Determines whether this container has at least one item from the specified folder.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>True if the container has at least one item from the specified folder; otherwise, false.</returns>
        public bool HasItemsFromFolder(DirectoryPath folderPath)
        {
            return mLock.DoRead(
                () =>
                    {
                        FolderNode folder = mItemsFileSystem.GetFolder(folderPath);

                        if (folder == null)
                        {
                            return false;
                        }

                        return folder.HasItemsInTree();
                    });
        }

        /// <summary>
        /// Enumerates all the items.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{IBaseItem}" />.</returns>
        public IEnumerable<IBaseItem> EnumerateItems()
        {
            // The items are copied while the read lock is held, so the caller gets a snapshot
            // that stays valid after the lock is released.
            return mLock.DoRead(() => mItemsFileSystem.EnumerateItems().ToArray());
        }

        /// <summary>
        /// Gets the items from the specified folder.
        /// </summary>
        /// <param name="folderPath">The folder path.</param>
        /// <param name="includeSubfolders">Indicates whether to include subfolders.</param>
        /// <returns>An <see cref="IEnumerable{IBaseItem}" />.</returns>
        public IEnumerable<IBaseItem> GetItemsFromFolder(DirectoryPath folderPath, bool includeSubfolders)
        {
            return mLock.DoRead(
                () =>
                    {
                        FolderNode folder = mItemsFileSystem.GetFolder(folderPath);

                        if (folder == null)
                        {
                            return Enumerable.Empty<IBaseItem>();
                        }

                        if (includeSubfolders == false)
                        {
                            // Copies the folder's items so the caller gets a snapshot instead of a
                            // live view of the list.
                            return folder.Items.ToArray();
                        }

                        return folder.GetItemsInTree();
                    });
        }

        /// <summary>
        /// Loads the items.
        /// </summary>
        /// <param name="tx">The transaction.</param>
        /// <param name="items">The items.</param>
        public void LoadItems(ITransaction tx, IEnumerable<IBaseItem> items)
        {
            mLock.DoWrite(
                () =>
                    {
                        // Groups items by folder so each folder is looked up or created only once,
                        // for example 10 items in 2 folders means 2 lookups.
                        Dictionary<DirectoryPath, List<IBaseItem>> itemsByFolder =
                            items.ToDictionaryOfList(i => i.FilePath.DirectoryPath);

                        foreach (var item in itemsByFolder)
                        {
                            DirectoryPath folderPath = item.Key;
                            List<IBaseItem> folderItems = item.Value;

                            // AddItems does not check for duplicates, so loading the same items
                            // twice stores them twice.
                            mItemsFileSystem.GetOrAddFolder(folderPath).AddItems(folderItems);
                        }

                        AreItemsLoaded = true;

                        // The event carries every input item, while AddItems below reports only
                        // those that were actually new.
                        tx.AddDomainEvent(new CataloguedItemsLoaded(items));
                    });
        }

        /// <summary>
        /// Adds the items.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="tx">The transaction.</param>
        public void AddItems(ITransaction tx, IEnumerable<IBaseItem> items)
        {
            mLock.DoWrite(
                () =>
                    {
                        List<IBaseItem> addedItems = new List<IBaseItem>();

                        foreach (IBaseItem item in items)
                        {
                            bool added = mItemsFileSystem.GetOrAddFolder(item.FilePath.DirectoryPath).AddItemIfNotContained(item);

                            if (added)
                            {
                                addedItems.Add(item);
                            }
                        }

                        // An event is raised only when at least one item was new, so a batch made
                        // only of duplicates stays silent.
                        if (addedItems.Any())
                        {
                            tx.AddDomainEvent(new CataloguedItemsAdded(addedItems));
                        }
                    });
        }

        /// <summary>
        /// Adds the item if it is not already contained.
        /// </summary>
        /// <param name="item">The item to add.</param>
        private void AddItem(IBaseItem item)
        {
            mLock.DoWrite(
                () =>
                    {
                        bool added = mItemsFileSystem.GetOrAddFolder(item.FilePath.DirectoryPath).AddItemIfNotContained(item);

                        if (added)
                        {
                            // Published straight to the message bus rather than through a
                            // transaction, since this path starts from a domain event and not from
                            // a caller's transaction.
                            MessageBus.PublishEventAsync(new CataloguedItemsAdded(item));
                        }
                    });
        }

        /// <summary>
        /// Removes the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        private void RemoveItem(IBaseItem item)
        {
            mLock.DoWrite(
                () =>
                    {
                        // GetOrAddFolder may create an empty folder just to attempt the removal.
                        bool removed = mItemsFileSystem.GetOrAddFolder(item.FilePath.DirectoryPath).RemoveItem(item);

                        if (removed)
                        {
                            MessageBus.PublishEventAsync(new CataloguedItemsRemoved(item));
                        }
                    });
        }

        /// <summary>
        /// Called when an item's full path changed.
        /// </summary>
        /// <param name="evnt">The <see cref="ItemFullPathChanged" /> parameters.</param>
        private void OnItemFullPathChangedDomainEventHandler(ItemFullPathChanged evnt)
        {
            // Items that are not catalogued are not held here, so their moves are ignored.
            if (evnt.Item.IsCatalogued == false)
            {
                return;
            }

            FilePath oldItemPath = evnt.OldItemPath;
            FilePath newItemPath = evnt.Item.FilePath;

            bool directoryNotChanged = oldItemPath.DirectoryPath.Equals(newItemPath.DirectoryPath);

            // No need to do anything if the containing folder hasn't changed.
            if (directoryNotChanged)
            {
                // The file name has changed, that's all.
                return;
            }

            mLock.DoWrite(
                () =>
                    {
                        FolderNode oldDirectoryNode = mItemsFileSystem.GetFolder(oldItemPath.DirectoryPath);

                        // When the old folder is missing, the item is still added at its new
                        // location.
                        if (oldDirectoryNode != null)
                        {
                            // Remove the old file.
                            oldDirectoryNode.RemoveItem(evnt.Item);
                        }

                        // Add to the new path.
                        mItemsFileSystem.GetOrAddFolder(newItemPath.DirectoryPath).AddItemIfNotContained(evnt.Item);
                    });
        }

        /// <summary>
        /// Called when an item's IsCatalogued flag changed.
        /// </summary>
        /// <param name="evnt">The event parameters.</param>
        private void OnItemIsCataloguedChangedDomainEventHandler(ItemIsCataloguedChanged evnt)
        {
            if (evnt.Item.IsCatalogued)
            {
                AddItem(evnt.Item);
            }
            else
            {
                RemoveItem(evnt.Item);
            }
        }

        /// <summary>
        /// Called when a repository's full path changed.
        /// </summary>
        /// <param name="evnt">The <see cref="RepositoryFullPathChanged" /> parameters.</param>
        private void OnRepositoryFullPathChangedDomainEventHandler(RepositoryFullPathChanged evnt)
        {
            DirectoryPath oldFolderPath = evnt.OldRepositoryPath;
            DirectoryPath newFolderPath = evnt.Repository.DirectoryPath;

            // The upgradeable read lets the common case of a missing folder finish without
            // blocking other readers.
            mLock.DoUpgradeableRead(
                () =>
                    {
                        FolderNode folder = mItemsFileSystem.GetFolder(oldFolderPath);

                        if (folder == null)
                        {
                            // If the folder is already gone, do nothing.
                            return;
                        }

                        mLock.DoWrite(
                            () =>
                                {
                                    // Looked up again under the write lock because the destination
                                    // may already exist, and then the two trees are merged instead
                                    // of replaced.
                                    FolderNode newFolder = mItemsFileSystem.GetFolder(newFolderPath);

                                    if (newFolder == null)
                                    {
                                        // There's nothing to merge into, simply move by cloning.
                                        newFolder = folder.Clone(newFolderPath);

                                        // Read before any removal, because RemoveSubfolder clears
                                        // the folder's Parent.
                                        FolderNode oldParent = folder.Parent;

                                        if (oldParent == null)
                                        {
                                            // The folder is a root folder.
                                            mItemsFileSystem.RemoveRootFolder(folder);

                                            mItemsFileSystem.AddRootFolder(newFolder);
                                        }
                                        else
                                        {
                                            // Remove from parent.
                                            oldParent.RemoveSubfolder(folder);

                                            // When the parent is unchanged, this is a rename
                                            // within one folder, so the clone is attached directly
                                            // and no walk from the root is needed.
                                            if (newFolder.DirectoryPath.Parent == oldParent.DirectoryPath)
                                            {
                                                // Bring home to the new place.
                                                oldParent.AddSubfolder(newFolder);
                                            }
                                            else
                                            {
                                                // Add to the file system.
                                                mItemsFileSystem.AddNewFolder(newFolder);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // We have to merge the folder into the new place.
                                        newFolder.TransferItemsFrom(folder);

                                        // Since we are not keeping the folder, we need to free up its tree from items.
                                        folder.ClearItemsFromTree();

                                        // Remove from parent.
                                        if (folder.Parent != null)
                                        {
                                            folder.RemoveFromParent();
                                        }
                                        else
                                        {
                                            // The folder is a root folder.
                                            mItemsFileSystem.RemoveRootFolder(folder);
                                        }
                                    }
                                });
                    });
        }
    }
}
