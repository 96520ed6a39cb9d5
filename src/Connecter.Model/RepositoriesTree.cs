/*
 * Keeps an in-memory picture of known repositories: a list of user-root repositories and a
 * weak-reference cache of every repository handed to it, so repositories nobody else references
 * drop out of the cache. Queries read the current immutable snapshots without locking, while every
 * mutation takes mWriteLock, swaps in new immutable collections, links parents and children, and
 * records domain events on the given transaction or posts messages on MessageBus. Helpers suffixed
 * NonLocking expect the caller to already hold mWriteLock. Several mutations call other locking
 * members while holding the lock, which works because C# lock is reentrant on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.ComponentModel.Composition;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;

namespace Connecter.Model
{
    /// <summary>
    /// Contains complete repositories tree in memory and is used as cache
    /// </summary>
    [Export(typeof (IRepositoriesTree))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RepositoriesTree : IRepositoriesTree
    {
        /// <summary>
        /// Serializes every change to the tree and the cache; readers never take it.
        /// </summary>
        readonly object mWriteLock;
        /// <summary>
        /// Guards only the swap of mRootRepositories, taken inside the helpers that replace it.
        /// </summary>
        readonly object mRootRepositoriesLock = new object(); 
        /// <summary>
        /// Replaced wholesale on each change, so a reader holding the old list is never disturbed.
        /// </summary>
        ImmutableList<IRepository> mRootRepositories;
        /// <summary>
        /// Weak references let collected repositories vanish; dead entries are purged lazily by
        /// CleanupNonLiveReferencesNonLocking.
        /// </summary>
        ImmutableArray<WeakReference> mRepositoriesCache;

        public RepositoriesTree()
        {
            mWriteLock = new object();
            mRootRepositories = ImmutableList<IRepository>.Empty;
            mRepositoriesCache = ImmutableArray<WeakReference>.Empty;
        }

        /// <summary>
        /// True when the path is a root itself or lies anywhere below one, so for roots C:\a this
        /// holds for C:\a and C:\a\b\c.
        /// </summary>
        public bool ContainsPath(DirectoryPath repositoryPath)
        {
            return mRootRepositories.Any(r => r.DirectoryPath == repositoryPath || repositoryPath.IsSubdirectoryOf(r.DirectoryPath));
        }

        public bool ContainsRootRepository(DirectoryPath repositoryPath)
        {
            return mRootRepositories.Any(r => r.DirectoryPath.Equals(repositoryPath));
        }

        public bool ContainsRepository(Func<IRepository, bool> predicate)
        {
            // Searches the roots plus whatever DescendantsAndSelf yields for them, so repositories
            // that are cached but not attached under a root are not seen.
            return mRootRepositories.DescendantsAndSelf().Any(predicate);
        }

        public IRepository FindRepository(Func<IRepository, bool> predicate)
        {
            return mRootRepositories.DescendantsAndSelf().FirstOrDefault(predicate);
        }

        public IEnumerable<IRepository> GetAllRepositories()
        {
            // Materialized so the caller gets a fixed copy that later cache swaps or collections
            // cannot change; it covers every live cached repository, not just the tree under the
            // roots.
            return GetRepositoriesFromCache().ToArray();
        }

        public IEnumerable<IRepository> GetRootRepositories()
        {
            return mRootRepositories;
        }

        public IRepository TrGetRepository(DirectoryPath repositoryPath)
        {
            // Returns null when no live cached repository has this path.
            return GetRepositoriesFromCache().FirstOrDefault(r => r.DirectoryPath == repositoryPath);
        }

        public void LoadRootRepositories(ITransaction tx, IEnumerable<IRepository> roots)
        {
            lock (mWriteLock)
            {
                foreach (var r in roots)
                {
                    // Duplicates are ignored by AddRootRepositoryToList, so reloading a root is
                    // harmless.
                    AddRootRepositoryToList(r);
                    if (!ContainsInCacheNonLocking(r.DirectoryPath))
                        AddToCacheNonLocking(r);
                    // Runs after caching r so r's cached direct subdirectories get attached
                    // beneath it.
                    AddChildren(tx, r);
                }

                // One event is raised for the whole batch, after all roots are linked.
                tx.AddDomainEvent(new RootRepositoriesLoaded(roots));
            }
        }

        public void AddNewRootRepository(ITransaction tx, IRepository repository)
        {
            lock (mWriteLock)
            {
                if (!ContainsInCacheNonLocking(repository.DirectoryPath))
                    AddToCacheNonLocking(repository);

                // Only user roots enter the root list, and the event fires only when the
                // repository was not already listed.
                if (repository.IsUserRoot && AddRootRepositoryToList(repository))
                {
                    tx.AddDomainEvent(new RootRepositoryAdded(repository));
                }

                // add potential children (the repository could have been set to be below existing one in hierarchy)
                AddChildren(tx, repository);
            }
        }

        public void CacheRepository(IRepository repository)
        {
            lock (mWriteLock)
            {
                // Deduplicates by path, so a second object with an already cached path is not
                // cached.
                if (!ContainsInCacheNonLocking(repository.DirectoryPath))
                {
                    AddToCacheNonLocking(repository);
                }
            }
        }

        /// <summary>
        /// Changes user root for this repository
        /// </summary>
        /// <remarks>UI must prevent from changing user root for user root repository in a way that would alter repositories hierarchy</remarks>
        public void ChangeUserRoot(ITransaction tx, IRepository repository, bool isUserRoot)
        {
            lock (mWriteLock)
            {
                // Hard cast; an IRepository that is not a Repository throws InvalidCastException
                // here.
                var repository_imp = (Repository) repository;

                // Nothing happens unless ChangeIsUserRoot reports a change.
                if (repository_imp.ChangeIsUserRoot(tx, isUserRoot))
                {
                    if (isUserRoot)
                    {
                        if (AddRootRepositoryToList(repository))
                        {
                            tx.AddDomainEvent(new RootRepositoryAdded(repository_imp));

                            // repository could already contain user root repositories as children
                            var toRemove = repository_imp.GetChildren().Where(r => r.IsUserRoot).ToArray();
                            if (toRemove.Any())
                            {
                                foreach (var r in toRemove)
                                    r.ChangeIsUserRoot(tx, false);

                                tx.AddDomainEvent(new RepositoriesRemoved(toRemove, true));
                            }
                        }
                    }
                    else
                    {
                        // Reached when user-root status is cleared; the true flag marks the
                        // RepositoriesRemoved event as a user-root change.
                        RemoveRootRepositoryFromList(repository);
                        var e = new RepositoriesRemoved(repository, true);
                        tx.AddDomainEvent(e);
                    }
                }
            }
        }

        public bool RemoveRepositoryAndChildren(ITransaction tx, IRepository repo)
        {
            lock (mWriteLock)
            {
                // The core may call ChangeUserRoot, which re-enters mWriteLock on the same thread.
                return RemoveRepositoryAndChildrenCore(tx, (Repository)repo);
            }
        }

        public ChangeRepositoryPathResult ChangeRepositoryPath(ITransaction tx, IRepository repository, DirectoryPath newPath, ConflictResolucationPolicy policy)
        {
            lock (mWriteLock)
            {
                Repository conflicting = null;

                // Older OS cannot rename with two IOs that differ only by case.
                var onlyCaseDifferent = repository.DirectoryPath.IsOnlyCaseDifferent(newPath);
                // A rename that differs only by case skips the conflict lookup, so conflicting
                // stays null and nothing is removed.
                if (onlyCaseDifferent)
                {
                    ((Repository)repository).ChangeDirectoryPath(tx, newPath);
                }
                else
                {
                    conflicting = TrGetRepository(newPath) as Repository;

                    if (conflicting != null)
                    {
                        // With DontChange nothing is changed; the caller gets the conflicting
                        // repository back.
                        if (policy == ConflictResolucationPolicy.DontChange)
                        {
                            return new ChangeRepositoryPathResult(conflicting);
                        }

                        // For any policy other than DontChange the repository already at newPath
                        // is removed with its descendants before the rename.
                        RemoveRepositoryAndChildren(tx, conflicting);
                    }

                    ((Repository)repository).ChangeDirectoryPath(tx, newPath);
                }

                // Carries the removed conflicting repository, or null when there was none.
                return new ChangeRepositoryPathResult(conflicting);
            }
        }

        public void MergeRepositories(ITransaction tx, IRepository source, IRepository target)
        {
            lock (mWriteLock)
            {
                // Settings and children are folded into target first, so the cloned children exist
                // under target before source is torn down.
                MergeRepositoriesCore((Repository) source, (Repository) target);

                tx.AddDomainEvent(new RepositoriesMerged(source, target));
                
                // Sent while source is still cached and attached, before the removal below.
                MessageBus.SendMessage(new RepositoriesMergedMessage(tx, source, target));
                
                RemoveRepositoryAndChildrenCore(tx, (Repository) source); // children dhs added to parent by this method 
            }
        }

        /// <summary>
        /// Attaches cached repositories that are direct subdirectories of repository and, when
        /// repository is a user root, strips user-root status from every cached user root below it.
        /// Example: making C:\a a root with user roots C:\a\b and C:\a\b\c cached clears both, b
        /// from the direct-child pass and c from the deeper query.
        /// </summary>
        void AddChildren(ITransaction tx, IRepository repository)
        {
            // We loop new repos only. Another approach would be to foreach through roots and check for new chilren (very similar to what ChangeUserRoot does)
            var children = GetAllRepositories()
                .Where(r => r.DirectoryPath.IsDirectSubdirectoryOf(repository.DirectoryPath))
                .Cast<Repository>() //hard cast, should never fail
                .ToArray(); 
            
            var userRootsToClear = new List<Repository>();

            if (children.Any())
            {
                if (repository.IsUserRoot)
                {
                    var newChildRoots = children.Where(c => c.IsUserRoot);   
                    userRootsToClear.AddRange(newChildRoots);
                }

                ((Repository)repository).AddChildren(children);
            }
            if (repository.IsUserRoot)
            {
                // Covers user roots two or more levels down; direct children were handled above,
                // so nothing is collected twice.
                var secLevelChildRoots = GetAllRepositories().Where(r => r.IsUserRoot && r.DirectoryPath.IsSubdirectoryOf(repository.DirectoryPath) && !r.DirectoryPath.IsDirectSubdirectoryOf(repository.DirectoryPath))
                                                             .Cast<Repository>(); //hard cast, should never fail
                userRootsToClear.AddRange(secLevelChildRoots);
            }

            // raise event for user root change 
            if (userRootsToClear.Any())
            {
                // All cleared roots are reported in a single RepositoriesRemoved event.
                foreach (var r in userRootsToClear)
                    r.ChangeIsUserRoot(tx, false);

                tx.AddDomainEvent(new RepositoriesRemoved(userRootsToClear, true));
            }
        }

        /// <summary>
        /// Merges source into target recursively: flags are OR-ed, so a true in either wins.
        /// </summary>
        void MergeRepositoriesCore(Repository sourceRepository, Repository targetRepoitory)
        {
            // Starred
            targetRepoitory.IsStarred |= sourceRepository.IsStarred;

            // Hidden
            targetRepoitory.IsHidden |= sourceRepository.IsHidden; 

            // ShowFilesInSubfolders 
            if (!targetRepoitory.ShowFilesInSubfolders.IsEnabled && sourceRepository.ShowFilesInSubfolders.IsEnabled)
            {
                targetRepoitory.ShowFilesInSubfolders = sourceRepository.ShowFilesInSubfolders;
            }
            else if (!targetRepoitory.ShowFilesInSubfolders.ApplyOnSubfolders 
                        && sourceRepository.ShowFilesInSubfolders.IsEnabled && sourceRepository.ShowFilesInSubfolders.ApplyOnSubfolders)
            {
                // To apply on subfolders = on merge we don't want to apply apply on subfolders flag 
                // if the target repository has more specific setting for it's subfolders

                targetRepoitory.ShowFilesInSubfolders = sourceRepository.ShowFilesInSubfolders;
            }

            // subrepos
            var repositoriesToAdd = new List<Repository>();

            foreach (var sourceRepoChild in sourceRepository.GetChildren())
            {
                // Children are matched by name only, since their full paths differ under different
                // parents.
                var sameTargetSubrepo = targetRepoitory.GetChildren().FirstOrDefault(c => c.DirectoryPath.HasSameNameAs(sourceRepoChild.DirectoryPath));
                if (sameTargetSubrepo != null)
                {
                    MergeRepositoriesCore(sourceRepoChild, sameTargetSubrepo);
                }
                else
                {
                    // An unmatched child is cloned under target's path and every node of the clone
                    // is cached; CacheRepository re-enters mWriteLock.
                    var subrepoClone = sourceRepoChild.CloneBranch(targetRepoitory.DirectoryPath);
                    foreach (var repo in subrepoClone.DescendantsAndSelf())
                        CacheRepository(repo);
                    repositoriesToAdd.Add(subrepoClone);
                }
            }
        
            // Clones are attached after the loop, so lookups inside the loop see only target's
            // original children.
            targetRepoitory.AddChildren(repositoriesToAdd);
        }

        bool RemoveRepositoryAndChildrenCore(ITransaction tx, Repository repository)
        {
            // Returns false and does nothing when the repository is not in the cache or its
            // reference is dead.
            var removed = RemoveFromCacheNonLocking(repository);
            if (removed)
            {
                // Captured before the loop below, which also visits repository itself and may
                // clear its user-root flag through ChangeUserRoot.
                var isUserRoot = repository.IsUserRoot;

                repository.RemoveFromParent(); 

                // Non-root repositories get their event here; user roots get theirs through
                // ChangeUserRoot in the loop.
                if (!repository.IsUserRoot)
                    tx.AddDomainEvent(new RepositoriesRemoved(repository, false));

                foreach (Repository r in repository.DescendantsAndSelf())
                {
                    // For repository itself this second removal finds nothing and returns false
                    // harmlessly.
                    RemoveFromCacheNonLocking(r);
                    r.UnsetAllAttributes(tx);

                    ////// If repo had children user roots, we want to strip their user root status
                    if (r.IsUserRoot) 
                        ChangeUserRoot(tx, r, false);
                }

                MessageBus.SendMessage(new RepositoryRemovedMessage(tx, repository, isUserRoot));
            }

            return removed;
        }

        IEnumerable<IRepository> GetRepositoriesFromCache()
        {
            // Lazy: it reads whichever array mRepositoriesCache holds when enumeration starts.
            return mRepositoriesCache.Where(r => r.IsAlive).Select(r => r.Target).Cast<IRepository>();
        }

        /// <summary>
        /// Matches by path, unlike RemoveFromCacheNonLocking, which matches the object itself.
        /// </summary>
        bool ContainsInCacheNonLocking(DirectoryPath repositoryPath)
        {
            return GetRepositoriesFromCache().Any(r => r.DirectoryPath == repositoryPath);
        }

        void AddToCacheNonLocking(IRepository repository)
        {
            // Produces a new array; enumerations already under way keep the old one.
            mRepositoriesCache = mRepositoriesCache.Add(new WeakReference(repository));
        }

        bool RemoveFromCacheNonLocking(IRepository repository)
        {
            CleanupNonLiveReferencesNonLocking();

            // Compares Target by reference, so an equal but distinct repository object is not
            // found.
            var reference = mRepositoriesCache.FirstOrDefault(r => r.IsAlive && r.Target == repository);
            if (reference == null)
                return false;

            mRepositoriesCache = mRepositoriesCache.Remove(reference);

            return true;
        }

        void CleanupNonLiveReferencesNonLocking()
        {
            var toRemove = mRepositoriesCache.Where(r => !r.IsAlive);
            // Only replaces the array when something actually died.
            if (toRemove.Any())
                mRepositoriesCache = mRepositoriesCache.RemoveRange(toRemove);
        }

        bool AddRootRepositoryToList(IRepository repository)
        {
            lock (mRootRepositoriesLock)
            {
                // Returns true only when the repository was newly added, which callers use to
                // decide whether to raise RootRepositoryAdded.
                if (!mRootRepositories.Contains(repository))
                {
                    mRootRepositories = mRootRepositories.Add(repository);
                    return true;
                }

                return false;
            }
        }

        void RemoveRootRepositoryFromList(IRepository repository)
        {
            lock (mRootRepositoriesLock)
            {
                // Removing a repository that is not listed leaves the list unchanged.
                mRootRepositories = mRootRepositories.Remove(repository);
            }
        }
    }
}
