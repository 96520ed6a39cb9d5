/*
 * Outcome of moving a repository directory on disk, with the old path, the new path and a status.
 * The private constructor and private setters mean that the Successful and Failed factories set
 * every value once.
 */
using Connecter.IO;

namespace Connecter.Model
{
    public  class MoveRepositoryInFsResult
    {
        private MoveRepositoryInFsResult()
        {
        }

        public static MoveRepositoryInFsResult Successful(DirectoryPath repositoryPath, DirectoryPath newRepositoryPath)
        {
            return new MoveRepositoryInFsResult { Status = MoveRepositoryInFsStatus.Successful, RepositoryPath = repositoryPath, NewRepositoryPath = newRepositoryPath };
        }

        public static MoveRepositoryInFsResult Failed(DirectoryPath repositoryPath, DirectoryPath newRepositoryPath, MoveRepositoryInFsStatus status)
        {
            // The failure status comes from the caller; if it passes Successful, IsSuccessful
            // below is true.
            return new MoveRepositoryInFsResult { Status = status, RepositoryPath = repositoryPath, NewRepositoryPath = newRepositoryPath };
        }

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
                // Success is plain equality with the Successful status, and HasFailed is its
                // negation.
                return this.Status == MoveRepositoryInFsStatus.Successful;
            }
        }

        public MoveRepositoryInFsStatus Status { get; private set;  }

        public DirectoryPath RepositoryPath { get; private set; }

        public DirectoryPath NewRepositoryPath { get; private set; }
    }

}
