using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using sybelio;
using sybelio.ComponentModel;
using Connecter.IO;
using Connecter.Model.Repositories;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    ///     Represents an entity class for repositories.
    /// </summary>
    public class Repository : NotifyingPropertyChangeObject, ITransactionalObject, IRepository, IEquatable<Repository>
    {
        /// <summary>
        ///     Creates a repository
        /// </summary>
        /// <param name="repositoryPath">The path to the repository on disk.</param>
        /// <returns>A new repository instance.</returns>
        public static Repository Create(DirectoryPath repositoryPath) => new(repositoryPath, false, false);

        /// <summary>
        ///     Creates a repository which is marked as root.
        /// </summary>
        /// <param name="repositoryPath">The path to the repository on disk.</param>
        /// <param name="isCloudFolder"></param>
        /// <returns>A new repository instance.</returns>
        public static Repository CreateRoot(DirectoryPath repositoryPath, bool isCloudFolder) =>
            new(repositoryPath, true, isCloudFolder);

        // Exposed objects to synchronize access to a particular repository
        public object       SyncObject { get; private set; }
        public DirectoryName Name           => DirectoryPath.Name;
        public bool          IsNetworkPath  { get; private set; }

        /// <summary>
        ///     Gets or sets a value indicating whether this repository is the root of a user library.
        /// </summary>
        public bool IsUserRoot
        {
            get => mIsUserRoot;
            set
            {
                if (mIsUserRoot == value) return;
                OnPropertyChanging(nameof(IsUserRoot));
                mIsUserRoot = value;
                OnPropertyChanged(nameof(IsUserRoot));
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this repository is part of a cloud folder (e.g. OneDrive or Dropbox).
        /// </summary>
        public bool IsCloudFolder
        {
            get => mIsCloudFolder;
            set
            {
                if (mIsCloudFolder == value) return;
                OnPropertyChanging(nameof(IsCloudFolder));
                mIsCloudFolder = value;
                OnPropertyChanged(nameof(IsCloudFolder));
            }
        }

        /// <summary>
        ///     Gets the path to the directory which this repository represents.
        /// </summary>
        public DirectoryPath DirectoryPath { get; private set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the repository's directory is missing in the file system.
        /// </summary>
        public bool IsMissingInFS
        {
            get => mIsMissingInFS;
            set => SetIsMissingInFS(value, true);
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the repository is hidden.
        /// </summary>
        public bool IsHidden
        {
            get => mIsHidden;
            set
            {
                if (mIsHidden == value) return;
                OnPropertyChanging(nameof(IsHidden));
                mIsHidden = value;
                OnPropertyChanged(nameof(IsHidden));
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the repository is starred.
        /// </summary>
        public bool IsStarred
        {
            get => mIsStarred;
            set
            {
                if (mIsStarred == value) return;
                OnPropertyChanging(nameof(IsStarred));
                mIsStarred = value;
                OnPropertyChanged(nameof(IsStarred));
            }
        }
        

        public ShowFilesInSubfoldersData ShowFilesInSubfolders
        {
            get => mShowFilesInSubfolders;
            set
            {
                if (mShowFilesInSubfolders == value) return;
                OnPropertyChanging(nameof(ShowFilesInSubfolders));
                mShowFilesInSubfolders = value;
                OnPropertyChanged(nameof(ShowFilesInSubfolders));
            }
        }

        /// <summary>
        ///     Gets or sets the color which is associated with this repository.
        /// </summary>
        public RepositoryColor Color
        {
            get => mColor;
            set
            {
                // Compares by value so that reassigning an equal color raises no notification.
                if (mColor == null ? value == null : mColor.Equals(value)) return;
                OnPropertyChanging(nameof(Color));
                mColor = value;
                OnPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this repository has a parent.
        /// </summary>
        /// <remarks>
        ///     A repository may not have a parent, because that repository already lies in the user's root library.
        /// </remarks>
        public bool HasParent => Parent != null;

        /// <summary>
        ///     Gets the parent repository which contains this repository.
        /// </summary>
        /// <remarks>
        ///     A repository may not have a parent at all. This would be the case when the repository is in the
        ///     user's root library.
        /// </remarks>
        public Repository Parent
        {
            get => mParent;
            private set
            {
                if (mParent == null ? value == null : mParent.Equals(value)) return;
                OnPropertyChanging(nameof(Parent));
                mParent = value;
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        ///     Returns the number of children.
        /// </summary>
        /// <remarks>
        ///     This property will only return the number of direct child elements.
        /// </remarks>
        public int ChildrenCount => mChildren.Length;

        /// <summary>
        ///     Gets or sets the creation date of this repository.
        /// </summary>
        public DateTime DateCreated
        {
            // Dates raise only PropertyChanged, not PropertyChanging, unlike the other properties.
            get => mDateCreated;
            set
            {
                if (mDateCreated == value) return;
                mDateCreated = value;
                OnPropertyChanged(nameof(DateCreated));
            }
        }

        /// <summary>
        ///     Gets or sets the modification date of this repository.
        /// </summary>
        public DateTime DateModified
        {
            get => mDateModified;
            set
            {
                if (mDateModified == value) return;
                mDateModified = value;
                OnPropertyChanged(nameof(DateModified));
            }
        }

        /// <summary>
        ///     Gets the collection of external properties, added to this entity.
        /// </summary>
        public ExternalPropertiesCollection ExternalProperties { get; }

        /// <inheritdoc />
        IRepository? IRepository.Parent => mParent;

        IEnumerable<IRepository> IRepository.Children => mChildren;

        /// <summary>
        ///     Event is raised when a new child repository is added to this repository.
        /// </summary>
        public event SingleValueArgsEventHandler<IEnumerable<IRepository>> ChildrenAdded;

        /// <summary>
        ///     Event is raised when one child repository has been removed from this repository.
        /// </summary>
        public event SingleValueArgsEventHandler<IEnumerable<IRepository>> ChildenRemoved;

        private Repository()
        {
            mChildren = new Repository[0];
            ExternalProperties = new ExternalPropertiesCollection();
            mChildrenWriteLock = new object();
            mShowFilesInSubfolders = ShowFilesInSubfoldersData.Disabled;
            SyncObject = new object();
        }

        /// <summary>
        ///     Initializes a repository, usually only used internally or for unit testing purposes.
        /// </summary>
        /// <param name="directoryPath">The local directory path.</param>
        /// <param name="isUserRoot">A value indicating whether this repository is the user's root library.</param>
        /// <param name="isCloudFolder">A value indicating whether this repository is part of a cloud folder (e.g. OneDrive or Dropbox).</param>
        private Repository(DirectoryPath directoryPath, bool isUserRoot, bool isCloudFolder) : this()
        {
            DirectoryPath = directoryPath;
            IsNetworkPath = DirectoryPath.IsNetworkPath;
            mIsUserRoot   = isUserRoot;
            mIsCloudFolder = isCloudFolder;
        }

        /// <summary>
        /// Lets the caller set the network flag directly instead of deriving it from the path.
        /// </summary>
        private Repository(DirectoryPath directoryPath, bool isNetworkPath, bool isUserRoot, bool isCloudFolder)
            : this()
        {
            DirectoryPath = directoryPath;
            IsNetworkPath = isNetworkPath;
            mIsUserRoot   = isUserRoot;
            mIsCloudFolder = isCloudFolder;
        }

        /// <summary>
        ///     Changes the directory name of this repository to the specified value.
        /// </summary>
        /// <param name="newName">The new name of this repository.</param>
        public void ChangeName(ITransaction transaction, DirectoryName newName)
        {
            // For a root path the new name becomes the whole path, since a root has no parent to
            // combine it with.
            var newPath = DirectoryPath.IsRoot
                              ? DirectoryPath.Create(newName.Value)
                              : DirectoryPath.Parent.GetChildDirectoryPath(newName);

            // When the names compare equal, only the stored path is replaced, which refreshes a
            // different spelling without a transaction entry; otherwise the change goes through
            // the undoable path change.
            if (Name == newName)
            {
                OnPropertyChanging(nameof(Name));
                DirectoryPath = newPath;
                OnPropertyChanged(nameof(Name));
            }
            else
            {
                ChangeDirectoryPath(transaction, newPath);
            }
        }

        public bool ChangeIsUserRoot(ITransaction transaction, bool value)
        {
            // Returns false when nothing changed, so no domain event or undo entry is recorded for
            // a no-op.
            if (IsUserRoot == value) return false;
            
            transaction.AddDomainEvent(new RepositoryIsUserRootChanged(this));
            transaction.RegisterPropertyChange(this, nameof(IsUserRoot), IsUserRoot);
            IsUserRoot = value;
            
            return true;
            
        }

        public bool ChangeIsCloudFolder(ITransaction transaction, bool value)
        {
            if (IsCloudFolder == value) return false;
            
            transaction.RegisterPropertyChange(this, nameof(IsCloudFolder), IsCloudFolder);
            IsCloudFolder = value;

            return true;
        }

        /// <summary>
        ///     Changes the directory path of this repository to the specified value.
        /// </summary>
        /// <param name="newPath">The new path of this repository.</param>
        public void ChangeDirectoryPath(ITransaction transaction, DirectoryPath newPath)
        {
            // The old path and parent are captured before the change, because ChangeFullPathCore
            // may detach this repository from its parent and undo needs both to restore it.
            DirectoryPath prevPath   = DirectoryPath;
            Repository    oldParent = Parent;

            FullPathChangeResult result = ChangeFullPathCore(newPath);

            // A failed change means the path was unchanged, so nothing is registered and no event
            // or message goes out.
            if (result != FullPathChangeResult.Failed)
            {
                var changeEvent = new RepositoryFullPathChanged(this, prevPath);
                transaction.RegisterChange(this, new RepositoryPathChange(oldParent, prevPath));
                transaction.AddDomainEvent(changeEvent);
                MessageBus.SendMessage(new RepositoryFullPathChangedMessage(transaction, this, prevPath));
            }
        }
        
        public void Star(ITransaction transaction)
        {
            if (IsStarred) return;

            // The previous value is recorded before the flag is set, so reverting the transaction
            // restores it.
            transaction.RegisterPropertyChange(this, nameof(IsStarred), false);
            IsStarred = true;
        }
        
        public void Unstar(ITransaction transaction)
        {
            if (!IsStarred) return;

            transaction.RegisterPropertyChange(this, nameof(IsStarred), true);
            IsStarred = false;
        }
        
        public void Hide(ITransaction transaction)
        {
            if (IsHidden) return;

            transaction.RegisterPropertyChange(this, nameof(IsHidden), false);
            IsHidden = true;
        }

        public void Unhide(ITransaction transaction)
        {
            if (!IsHidden) return;

            transaction.RegisterPropertyChange(this, nameof(IsHidden), true);
            IsHidden = false;
        }

        /// <summary>
        ///     Changes the color of this repository.
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="color">The new color for this repository.</param>
        /// <param name="removeColorFromChildren">Indicates whether the color should be removed from child repositories.</param>
        public void ChangeColor(ITransaction transaction, RepositoryColor color, bool removeColorFromChildren)
        {
            // Compares references, so an equal but distinct color instance is still registered
            // here, while the property setter then skips the actual notification.
            if (Color != color)
            {
                transaction.RegisterPropertyChange(this, nameof(Color), Color);
                Color = color;
            }

            if (removeColorFromChildren)
            {
                // Clearing recurses through the whole branch, and each cleared color is registered
                // in the same transaction so one undo restores them all.
                foreach (var child in mChildren)
                    child.ChangeColor(transaction, null, removeColorFromChildren);
            }
        }

        public void SetShowFilesInSubfolders(ITransaction transaction,
                                             ShowFilesInSubfoldersData value)
        {
            if (ShowFilesInSubfolders == value) return;

            // The event carries the previous value, captured before the property is overwritten.
            transaction.AddDomainEvent(new RepositoryShowFilesInSubfoldersChanged(this, ShowFilesInSubfolders));
            transaction.RegisterPropertyChange(this, nameof(ShowFilesInSubfolders), ShowFilesInSubfolders);
            ShowFilesInSubfolders = value;
        }

        /// <summary>
        ///     Removes this repository from its parent.
        /// </summary>
        public void RemoveFromParent()
        {
            if (Parent != null)
                Parent.RemoveChild(this);
        }

        /// <summary>
        ///     Returns the collection of direct child repositories contained in this repository.
        /// </summary>
        /// <returns>A collection of child repositories.</returns>
        public IReadOnlyList<Repository> GetChildren() => mChildren;

        /// <summary>
        ///     Looks for a child repository with the specified file system path.
        /// </summary>
        /// <remarks>
        ///     The search will be executed recursively.
        /// </remarks>
        /// <param name="childPath">The file system path to the child repository.</param>
        /// <param name="includeChildRepositories">true, to include child repositories in search, otherwise false.</param>
        /// <returns>The found repository or null.</returns>
        public Repository FindChild(DirectoryPath childPath, bool includeChildRepositories = true)
        {
            // A snapshot is taken so the search runs on a stable array while writers may replace
            // mChildren.
            Repository[] children    = mChildren;
            Repository?  searchResult = children.FirstOrDefault(child => child.DirectoryPath == childPath);
            if (includeChildRepositories && searchResult == null)
            {
                foreach (Repository child in children)
                {
                    // Direct children are checked first, and only then is each child's subtree
                    // searched depth-first; the first match wins.
                    searchResult = child.FindChild(childPath);

                    if (searchResult != null) break;
                }
            }

            return searchResult;
        }

        IRepository IRepository.GetChild(int index) => mChildren[index];

        /// <summary>
        ///     Adds the specified repository as a child repository to this parent.
        /// </summary>
        /// <param name="repository">The repository that will be added to this parent.</param>
        public void AddChild(Repository repository) => AddChildren(new[] {repository});

        /// <summary>
        ///     Adds the specified repositories as child repositories to this parent.
        /// </summary>
        /// <param name="repositories">The repositories that will be added to this parent.</param>
        public void AddChildren(IEnumerable<Repository> repositories)
        {
            var addedChildren = new HashSet<Repository>();
            // The lock serializes writers only; readers take a snapshot of the array, which is
            // replaced rather than modified in place.
            lock (mChildrenWriteLock)
            {
                foreach (Repository child in repositories)
                {
                    Repository? oldParent = child.Parent;
                    // A child is skipped only when it already belongs to this parent and is
                    // already listed, so repeated adds raise no event.
                    if (oldParent == null || !oldParent.Equals(this) || !mChildren.Contains(child))
                    {
                        // Children inherit the network flag of their parent.
                        child.IsNetworkPath = IsNetworkPath;
                        child.Parent        = this;
                        addedChildren.Add(child);
                    }
                }

                // Union keeps the existing order and drops duplicates, and a new array is assigned
                // so earlier snapshots stay unchanged.
                mChildren = mChildren.Union(addedChildren).ToArray();
            }

            // if there are actually any changes, then raise the event for this.
            if (addedChildren.Any()) OnChildrenAdded(addedChildren);
        }

        /// <summary>
        ///     Removes the specified repository from this parent.
        /// </summary>
        /// <param name="repository">The repository that will be removed.</param>
        public void RemoveChild(Repository repository) => RemoveChildren(new[] {repository});

        /// <summary>
        ///     Removes all specified repositories from this parent.
        /// </summary>
        /// <param name="repositories">The repositories that will be removed.</param>
        public void RemoveChildren(IEnumerable<Repository> repositories)
        {
            var removedChildren = new HashSet<Repository>();
            lock (mChildrenWriteLock)
            {
                foreach (Repository child in repositories)
                {
                    if (mChildren.Contains(child))
                    {
                        child.Parent = null;
                        removedChildren.Add(child);
                    }
                }

                // A new array is built instead of removing in place, so concurrent readers holding
                // the old array remain valid.
                mChildren = mChildren.Where(r => !removedChildren.Contains(r)).ToArray();
            }

            // if there are actually any changes, then raise the event for this.
            if (removedChildren.Any()) OnChildrenRemoved(removedChildren);
        }

        /// <summary>
        ///     Creates a copy of this repository as well as all its children. The copy will have a different path.
        /// </summary>
        /// <param name="newParentPath">The path to the new parent repository.</param>
        /// <returns>A copy of this repository which will have a different path and maintains all child repositories.</returns>
        public Repository CloneBranch(DirectoryPath newParentPath)
        {
            // The clone keeps this repository's name under the new parent, e.g. parent "D:\New"
            // and name "Chairs" give "D:\New\Chairs".
            DirectoryPath newPath = newParentPath.GetChildDirectoryPath(Name);
            // Color, user root and cloud flags are not carried over to the clone.
            var           result  = Create(newPath);
            result.IsHidden              = IsHidden;
            result.IsStarred             = IsStarred;
            result.IsMissingInFS         = IsMissingInFS;
            result.IsNetworkPath         = IsNetworkPath;
            result.ShowFilesInSubfolders = ShowFilesInSubfolders;

            // do not put a lock here since it could cause a deadlock with the main thread in detached state
            Repository[] children = mChildren;
            foreach (Repository child in children)
            {
                Repository clone = child.CloneBranch(result.DirectoryPath);
                result.AddChild(clone);
            }

            return result;
        }

        /// <inheritdoc />
        void ITransactionalObject.RevertChanges(IReadOnlyList<object> changes)
        {
            // Changes are reverted newest first, so later changes that depended on earlier ones
            // are undone before those earlier ones.
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                object c = changes[i];

                if (c is RepositoryPathChange pathChange)
                {
                    ChangeFullPathCore(pathChange.OldPath);

                    // Reattaches to the former parent, because a move removed this repository from
                    // that parent's children; adding is skipped for already present children.
                    if (pathChange.Parent != null) pathChange.Parent.AddChild(this);
                }
                else if (c is PropertyChange propChange)
                {
                    propChange.Apply();
                }
            }
        }
        
        private class RepositoryPathChange
        {
            public readonly Repository    Parent;
            public readonly DirectoryPath OldPath;

            public RepositoryPathChange(Repository parent, DirectoryPath oldPath)
            {
                Parent  = parent;
                OldPath = oldPath;
            }
        }
        
        private FullPathChangeResult ChangeFullPathCore(DirectoryPath newPath)
        {
            bool isOnlyCaseDifferent = DirectoryPath.IsOnlyCaseDifferent(newPath);

            // Case-only renames keep the parent link and network flag untouched, because the
            // directory stays in the same place on a case-insensitive file system.
            if (isOnlyCaseDifferent)
            {
                // Compares the parents by case as well, so the result tells whether a case change
                // also affects ancestors, e.g. "A\b" to "a\b" versus "A\b" to "A\B".
                bool isOnlyParentDifferent = DirectoryPath.Parent.IsOnlyCaseDifferent(newPath.Parent);

                OnPropertyChanging(nameof(DirectoryPath));
                OnPropertyChanging(nameof(Name));

                DirectoryPath = newPath;

                // Children are re-rooted under the new path so their full paths stay consistent
                // with this repository, e.g. "A\b\c" becomes "a\b\c".
                lock (mChildrenWriteLock)
                {
                    foreach (Repository child in mChildren)
                        child.ChangeFullPathCore(child.DirectoryPath.ChangeParent(newPath));
                }

                OnPropertyChanged(nameof(DirectoryPath));
                OnPropertyChanged(nameof(Name));

                return isOnlyParentDifferent
                           ? FullPathChangeResult.FullPathCaseChangeOnly
                           : FullPathChangeResult.NameCaseChangeOnly;
            }

            // A path that differs from the current one only in letter case was handled above, so
            // reaching here with an equal path means nothing changed and the caller records no
            // transaction entry or event.
            if (DirectoryPath == newPath) return FullPathChangeResult.Failed;

            if (Parent != null)
            {
                // remove itselfe from the children
                if (!newPath.IsDirectSubdirectoryOf(Parent.DirectoryPath))
                {
                    Parent.RemoveChild(this);
                }
            }

            {
                bool    isNetworkPath = newPath.IsNetworkPath;
                bool    pathChanged   = Name != newPath.Name;
                bool    networkChanged = isNetworkPath != IsNetworkPath;

                // Changing notifications are raised before the path is assigned, and changed
                // notifications only after all children are re-rooted, so listeners never see a
                // half-updated branch.
                OnPropertyChanging(nameof(DirectoryPath));
                if (pathChanged) OnPropertyChanging(nameof(Name));
                if (networkChanged) OnPropertyChanging(nameof(IsNetworkPath));

                DirectoryPath = newPath;

                IsNetworkPath = isNetworkPath;
                lock (mChildrenWriteLock)
                {
                    foreach (Repository child in mChildren)
                        child.ChangeFullPathCore(child.DirectoryPath.ChangeParent(newPath));
                }

                OnPropertyChanged(nameof(DirectoryPath));
                if (pathChanged) OnPropertyChanged(nameof(Name));
                if (networkChanged) OnPropertyChanged(nameof(IsNetworkPath));

                return FullPathChangeResult.Successful;
            }
        }

        private void OnChildrenAdded(IEnumerable<IRepository> children)
        {
            OnPropertyChanged(nameof(ChildrenCount));
            var handler = ChildrenAdded;
            if (handler != null)
            {
                var e = new SingleValueEventArgs<IEnumerable<IRepository>>(children);
                handler(this, e);
            }
        }

        private void OnChildrenRemoved(IEnumerable<IRepository> children)
        {
            OnPropertyChanged(nameof(ChildrenCount));
            var handler = ChildenRemoved;
            if (handler != null)
            {
                var e = new SingleValueEventArgs<IEnumerable<IRepository>>(children);
                handler(this, e);
            }
        }

        private void SetIsMissingInFS(bool value, bool raiseDomainEvent)
        {
            if (mIsMissingInFS == value) return;
            OnPropertyChanging(nameof(IsMissingInFS));
            mIsMissingInFS = value;
            OnPropertyChanged(nameof(IsMissingInFS));
            // A missing directory implies missing descendants, so the flag is pushed down without
            // raising further events; clearing it does not propagate.
            if (mIsMissingInFS)
            {
                Repository[] children = mChildren;
                foreach (Repository child in children)
                    child.SetIsMissingInFS(true, false);
            }

            if (raiseDomainEvent)
                MessageBus.PublishEvent(new RepositoryBranchMissingStateChanged(this));
        }

        /// <inheritdoc />
        public bool Equals(IRepository? other)
        {
            return EqualsCore(other as Repository);
        }

        /// <inheritdoc />
        public bool Equals(Repository? other)
        {
            return EqualsCore(other);
        }


        private bool EqualsCore(Repository other)
        {
            // Equality is based on the directory path, so two instances with the same path are
            // treated as the same repository.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return DirectoryPath == other.DirectoryPath;
        }

        /// <inheritdoc />
        public override string ToString() =>
            $"Repository - FullPath: {DirectoryPath}, IsUserRoot: {IsUserRoot}";

        private readonly object mChildrenWriteLock;

        private Repository[] mChildren;
        private bool         mIsUserRoot;
        private bool         mIsCloudFolder;
        private bool         mIsMissingInFS;
        private bool         mIsHidden;
        private bool         mIsStarred;
        private ShowFilesInSubfoldersData mShowFilesInSubfolders;
        private RepositoryColor      mColor;
        private Repository?          mParent;
        private DateTime             mDateCreated;
        private DateTime             mDateModified;

        #region Nested type: FullPathChangeResult
        
        private enum FullPathChangeResult
        {
            Successful,
            Failed,
            NameCaseChangeOnly,
            FullPathCaseChangeOnly
        }

        #endregion

    }
}
