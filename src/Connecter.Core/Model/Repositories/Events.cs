/*
 * Domain events about repositories: started and finished pairs for delete, move and remove,
 * merges, removals, flag and setting changes, path changes, and loading or adding root
 * repositories. Each event gets its data only through its constructor and exposes it through
 * private setters. Finished events keep one success flag and derive HasFailed from it. Change
 * events carry the repository, and where needed the prior value; the current value is read from
 * the repository itself.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// Closes a delete begun with DeleteRepositoryStarted, recording whether the repository was a
    /// user root and whether deletion succeeded.
    /// </summary>
    public class DeleteRepositoryFinished : IDomainEvent
    {
        public DeleteRepositoryFinished(IRepository repository, bool wasUerRoot, bool isSuccessfullyDeleted)
        {
            this.Repository = repository;
            this.WasUserRoot = wasUerRoot;
            this.IsSuccessfullyDeleted = isSuccessfullyDeleted;
        }

        public bool WasUserRoot { get; private set; }

        /// <summary>
        /// Derived from IsSuccessfullyDeleted, so the two can never disagree.
        /// </summary>
        public bool HasFailed
        {
            get
            {
                return !this.IsSuccessfullyDeleted;
            }
        }

        public bool IsSuccessfullyDeleted { get; private set; }

        public IRepository Repository { get; private set; }
    }

    public class DeleteRepositoryStarted : IDomainEvent
    {
        public DeleteRepositoryStarted(IRepository repository)
        {
            this.Repository = repository;
        }

        public IRepository Repository { get; private set; }
    }

    /// <summary>
    /// Closes a move begun with MoveRepositoryStarted; only the success flag is stored, and
    /// HasFailed is its negation.
    /// </summary>
    public class MoveRepositoryFinished : IDomainEvent
    {
        public MoveRepositoryFinished(IRepository repository, bool isSuccessful)
        {
            this.Repository = repository;
            this.IsSuccessful = isSuccessful;
        }

        public bool HasFailed
        {
            get
            {
                return !this.IsSuccessful;
            }
        }

        public bool IsSuccessful { get; private set; }

        public IRepository Repository { get; private set; }
    }

    public class MoveRepositoryStarted : IDomainEvent
    {
        public MoveRepositoryStarted(IRepository repository )
        {
            this.Repository = repository;
        }

        public IRepository Repository { get; private set; }
    }

    /// <summary>
    /// Same shape as DeleteRepositoryFinished, but for removal, with its own success flag and the
    /// user-root state given by the caller.
    /// </summary>
    public class RemoveRepositoryFinished : IDomainEvent
    {
        public RemoveRepositoryFinished(IRepository repository, bool wasUerRoot, bool isSuccessfullyRemoved)
        {
            this.Repository = repository;
            this.WasUserRoot = wasUerRoot;
            this.IsSuccessfullyRemoved = isSuccessfullyRemoved;
        }

        public bool WasUserRoot { get; private set; }

        public bool HasFailed
        {
            get
            {
                return !this.IsSuccessfullyRemoved;
            }
        }

        public bool IsSuccessfullyRemoved { get; private set; }

        public IRepository Repository { get; private set; }
    }

    public class RemoveRepositoryStarted : IDomainEvent
    {
        public RemoveRepositoryStarted(IRepository repository)
        {
            this.Repository = repository;
        }

        public IRepository Repository { get; private set; }
    }

    /// <summary>
    /// Names both sides of a merge: the repository merged away and the repository it was merged
    /// into.
    /// </summary>
    public sealed class RepositoriesMerged : IDomainEvent
    {
        public RepositoriesMerged(IRepository sourceRepository, IRepository targetRepository)
        {
            this.SourceRepository = sourceRepository;
            this.TargetRepository = targetRepository;
        }

        public IRepository SourceRepository { get; private set; }

        public IRepository TargetRepository { get; private set; }
    }

    public sealed class RepositoriesRemoved : IDomainEvent
    {
        /// <summary>
        /// Wraps the single repository in a one-element array and delegates, so both constructors
        /// share the same copying step.
        /// </summary>
        public RepositoriesRemoved(IRepository repository, bool isUserRoot) : this(new [] { repository }, isUserRoot)
        {
        }

        public RepositoriesRemoved(IEnumerable<IRepository> repositories, bool wereUserRoots)
        {
            // ToArray takes a snapshot, so later changes to the passed sequence do not alter
            // Repositories, and a lazy query runs exactly once here.
            this.Repositories = repositories.ToArray();
            // A single flag applies to every repository in the event together.
            this.WereUserRoots = wereUserRoots;
        }

        public bool WereUserRoots { get; private set; }

        public IEnumerable<IRepository> Repositories { get; private set; }

    }

    /// <summary>
    /// Carries the parent of the branch whose missing state changed, not the branch itself.
    /// </summary>
    public sealed class RepositoryBranchMissingStateChanged : IDomainEvent
    {
        public RepositoryBranchMissingStateChanged(IRepository branchParent)
        {
            this.BranchParent = branchParent;
        }

        public IRepository BranchParent { get; private set; }
    }

    /// <summary>
    /// Only the old path is stored; the new path is read from Repository.DirectoryPath.
    /// </summary>
    public sealed class RepositoryFullPathChanged : IDomainEvent
    {
        public RepositoryFullPathChanged(IRepository repository, DirectoryPath oldPath)
        {
            this.Repository = repository;
            this.OldRepositoryPath = oldPath;
        }

        public DirectoryPath OldRepositoryPath { get; private set; }

        public IRepository Repository { get; private set; }
    }

    /// <summary>
    /// Carries only the repository, so handlers read the new hidden state from it.
    /// </summary>
    public sealed class RepositoryIsHiddenChanged : IDomainEvent
    {
        public RepositoryIsHiddenChanged(IRepository repository)
        {
            this.Repository = repository;
        }

        public IRepository Repository { get; private set; }
    }

    /// <summary>
    /// Carries only the repository; the new starred state is read from it.
    /// </summary>
    public sealed class RepositoryIsStarredChanged : IDomainEvent
    {
        public RepositoryIsStarredChanged(IRepository repository)
        {
            this.Repository = repository;
        }

        public IRepository Repository { get; private set; }
    }

    /// <summary>
    /// Carries only the repository; the new user-root state is read from it.
    /// </summary>
    public sealed class RepositoryIsUserRootChanged : IDomainEvent
    {
        public RepositoryIsUserRootChanged(IRepository repository)
        {
            this.Repository = repository;
        }

        public IRepository Repository { get; private set; }
    }

    public class RepositoryShowFilesInSubfoldersChanged : IDomainEvent
    {
        /// <summary>
        /// Keeps the previous subfolder setting so handlers can compare it with the repository's
        /// current one.
        /// </summary>
        public RepositoryShowFilesInSubfoldersChanged(IRepository repository, ShowFilesInSubfoldersData oldValue)
        {
            this.Repository = repository;
            this.OldValue = oldValue;
        }

        public IRepository Repository { get; private set; }

        public ShowFilesInSubfoldersData OldValue { get; private set; }
    }

    public sealed class RootRepositoriesLoaded : IDomainEvent
    {
        public RootRepositoriesLoaded(IEnumerable<IRepository> rootRepositories)
        {
            // Stores the sequence as passed without copying it, unlike RepositoriesRemoved, so a
            // lazy sequence runs each time it is enumerated.
            this.RootRepositories = rootRepositories;
        }

        public IEnumerable<IRepository> RootRepositories { get; private set; }
    }

    public class RootRepositoriesLoadingFailed : IDomainEvent
    {
        /// <summary>
        /// Keeps the exception that stopped loading so handlers can report it.
        /// </summary>
        public RootRepositoriesLoadingFailed(Exception ex)
        {
            this.Exception = ex;
        }

        public Exception Exception { get; private set; }
    }

    public sealed class RootRepositoryAdded : IDomainEvent
    {
        /// <summary>
        /// Carries only the repository that joined the roots.
        /// </summary>
        public RootRepositoryAdded(IRepository repository)
        {
            this.Repository = repository;
        }

        public IRepository Repository { get; private set; }
    }
}
