/*
 * Defines the option and result objects used by repository operations, plus shortcut overloads for
 * the repository service. Each result pairs an outcome status with the repository or paths
 * involved and is built through static Successful or Failed factories. IsSuccessful is true only
 * when the status equals the Successful member of its enum, so HasFailed covers every other
 * status. AddRootRepositoryResult and ChangeStatusToCloudRepositoryResult reuse the generic
 * RepositoryActionResult base, while CopyRepositoryInFsResult stands alone and records a source
 * and a destination path. The extension class supplies a no-op progress reporter so callers can
 * skip progress tracking.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// Immutable: both values are fixed by the constructor and have private setters.
    /// </summary>
    public sealed class CopyRepositoryOptions
    {
        public CopyRepositoryOptions(bool copyCataloguedData, RevolveConflictingRepositoryStrategy conflictingRepositoryResolveStrategy)
        {
            CopyCataloguedData = copyCataloguedData;
            ConflictingRepositoryResolveStrategy = conflictingRepositoryResolveStrategy;
        }

        public bool CopyCataloguedData { get; private set; }
        public RevolveConflictingRepositoryStrategy ConflictingRepositoryResolveStrategy { get; private set; }
    }

    /// <summary>
    /// Base for results keyed by a status enum. Repository may be null when an operation produced
    /// no repository, and ToString handles that case.
    /// </summary>
    public class RepositoryActionResult<TStatus>
    {
        public RepositoryActionResult(IRepository repository, TStatus status)
        {
            Repository = repository;
            Status = status;
        }

        public IRepository Repository { get; private set; }
        public TStatus Status { get; private set; }

        public override string ToString()
        {
            // A null repository prints as an empty first part, for example ", SomeStatus", so
            // reading DirectoryPath cannot throw here.
            return string.Format("{0}, {1}", Repository == null ? string.Empty : Repository.DirectoryPath.ToString(), Status);
        }
    }

    public class AddRootRepositoryResult : RepositoryActionResult<AddRootRepositoryStatus>
    {
        /// <summary>
        /// Reads the path from the repository itself, so a null repository throws when
        /// DirectoryPath is read.
        /// </summary>
        public static AddRootRepositoryResult Successful(IRepository repository)
        {
            return new AddRootRepositoryResult(repository, repository.DirectoryPath, AddRootRepositoryStatus.Successful);
        }

        /// <summary>
        /// No repository exists on failure, so Repository is null and the attempted path is kept in
        /// RepositoryPath for reporting.
        /// </summary>
        public static AddRootRepositoryResult Failed(Connecter.IO.DirectoryPath repositoryPath, AddRootRepositoryStatus status)
        {
            return new AddRootRepositoryResult(null, repositoryPath, status);
        }

        public Connecter.IO.DirectoryPath RepositoryPath { get; private set; }
        public bool HasFailed { get { return !IsSuccessful; } }
        public bool IsSuccessful { get { return Status == AddRootRepositoryStatus.Successful; } }

        /// <summary>
        /// Private so that instances come only from the two factories.
        /// </summary>
        private AddRootRepositoryResult(IRepository repository, Connecter.IO.DirectoryPath repositoryPath, AddRootRepositoryStatus status)
            : base(repository, status)
        {
            RepositoryPath = repositoryPath;
        }

        /// <summary>
        /// Uses RepositoryPath rather than Repository, so failed results, whose Repository is null,
        /// still show the path.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}", RepositoryPath, Status);
        }
    }

    /// <summary>
    /// Each overload forwards to the service and fills in the shared no-op progress instance when
    /// no progress is given. The single-repository overloads wrap the repository in a one-element
    /// array and go through RemoveRepositoriesAsync.
    /// </summary>
    public static class IRepositoriesApplicationServiceExtensions
    {
        public static System.Threading.Tasks.Task RelocateRepositoryAsync(this IRepositoriesApplicationService service, IRepository repository)
        {
            return service.RelocateRepositoryAsync(repository, NoProgressActionProgress<IRepository>.Instance);
        }

        public static System.Threading.Tasks.Task RemoveRepositoriesAsync(this IRepositoriesApplicationService service, System.Collections.Generic.IEnumerable<IRepository> repositories)
        {
            return service.RemoveRepositoriesAsync(repositories, NoProgressActionProgress<IRepository>.Instance);
        }

        public static System.Threading.Tasks.Task RemoveRepositoryAsync(this IRepositoriesApplicationService service, IRepository repository)
        {
            return service.RemoveRepositoriesAsync(new IRepository[] { repository }, NoProgressActionProgress<IRepository>.Instance);
        }

        public static System.Threading.Tasks.Task RemoveRepositoryAsync(this IRepositoriesApplicationService service, IRepository repository, IActionProgress<IRepository> progress)
        {
            return service.RemoveRepositoriesAsync(new IRepository[] { repository }, progress);
        }
    }

    public class ChangeStatusToCloudRepositoryResult : RepositoryActionResult<ChangeStatusToCloudRepositoryStatus>
    {
        public static ChangeStatusToCloudRepositoryResult Successful(IRepository repository)
        {
            return new ChangeStatusToCloudRepositoryResult(repository, ChangeStatusToCloudRepositoryStatus.Successful);
        }

        /// <summary>
        /// Unlike AddRootRepositoryResult.Failed, the repository is kept on failure, so the base
        /// ToString can still show its path.
        /// </summary>
        public static ChangeStatusToCloudRepositoryResult Failed(IRepository repository, ChangeStatusToCloudRepositoryStatus status)
        {
            return new ChangeStatusToCloudRepositoryResult(repository, status);
        }

        public bool HasFailed { get { return !IsSuccessful; } }
        public bool IsSuccessful { get { return Status == ChangeStatusToCloudRepositoryStatus.Successful; } }

        public ChangeStatusToCloudRepositoryResult(IRepository repository, ChangeStatusToCloudRepositoryStatus status) : base(repository, status)
        {

        }
    }

    /// <summary>
    /// Not derived from RepositoryActionResult: it holds only the source and target paths of the
    /// copy, which both factories record whatever the outcome.
    /// </summary>
    public class CopyRepositoryInFsResult
    {
        public static CopyRepositoryInFsResult Successful(Connecter.IO.DirectoryPath repositoryPath, Connecter.IO.DirectoryPath newRepositoryPath)
        {
            return new CopyRepositoryInFsResult()
            {
                Status = CopyRepositoryInFsStatus.Successful,
                RepositoryPath = repositoryPath,
                NewRepositoryPath = newRepositoryPath,
            };
        }

        public static CopyRepositoryInFsResult Failed(Connecter.IO.DirectoryPath repositoryPath, Connecter.IO.DirectoryPath newRepositoryPath, CopyRepositoryInFsStatus status)
        {
            return new CopyRepositoryInFsResult()
            {
                Status = status,
                RepositoryPath = repositoryPath,
                NewRepositoryPath = newRepositoryPath,
            };
        }

        public bool HasFailed { get { return !IsSuccessful; } }
        public bool IsSuccessful { get { return Status == CopyRepositoryInFsStatus.Successful; } }
        public CopyRepositoryInFsStatus Status { get; private set; }
        public Connecter.IO.DirectoryPath RepositoryPath { get; private set; }
        public Connecter.IO.DirectoryPath NewRepositoryPath { get; private set; }

        /// <summary>
        /// Private so that the object initializers in the two factories are the only way to fill
        /// the private setters.
        /// </summary>
        private CopyRepositoryInFsResult()
        {

        }
    }
}
