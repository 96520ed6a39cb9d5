/*
 * Outcome of relocating a repository to a new directory. It keeps the old and new paths beside the
 * repository and status held by the RepositoryActionResult base. Instances come only from the
 * Successful and Failed factories. Success means only that the status equals Successful, and
 * HasFailed is its negation.
 */
using Connecter.IO;

namespace Connecter.Model
{
    public class RelocateRepositoryResult : RepositoryActionResult<RelocateRepositoryStatus>
    {
        /// <summary>
        /// Private, so callers must go through Successful or Failed.
        /// </summary>
        private RelocateRepositoryResult(BusinessObjects.IRepository repository, DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath, RelocateRepositoryStatus status) : base (repository, status)
        {
            this.OldRepositoryPath = oldRepositoryPath;
            this.NewRepositoryPath = newRepositoryPath;
        }

        public static RelocateRepositoryResult Successful(BusinessObjects.IRepository repository, DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            return new RelocateRepositoryResult(repository, oldRepositoryPath, newRepositoryPath, RelocateRepositoryStatus.Successful);
        }

        public static RelocateRepositoryResult Failed(BusinessObjects.IRepository repository, DirectoryPath newRepositoryPath, RelocateRepositoryStatus status)
        {
            // Takes the old path from repository.DirectoryPath when Failed runs, so it records
            // whatever path the repository holds at that moment.
            return new RelocateRepositoryResult(repository, repository.DirectoryPath, newRepositoryPath, status);
        }

        public DirectoryPath OldRepositoryPath { get; private set;}

        public DirectoryPath NewRepositoryPath { get; private set; }

        public bool HasFailed
        {
            get
            {
                return !this.IsSuccessful;
            }
        }

        public bool IsSuccessful
        {
            get
            {
                return this.Status == RelocateRepositoryStatus.Successful;
            }
        }

        public override string ToString()
        {
            // Prints only the two paths and the status; the repository itself is left out.
            return $"{this.OldRepositoryPath}, {this.NewRepositoryPath}, {this.Status}";
        }
    }

}
