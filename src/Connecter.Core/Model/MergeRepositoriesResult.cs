/*
 * Outcome of merging a repository into a target path, built only through Successful or Failed,
 * with the repository and status kept by the RepositoryActionResult base. Success is decided
 * solely by the status equalling Successful, so Failed given that status reports success.
 * ErrorMessage is set only by Failed and stays null on success.
 */
using Connecter.IO;

namespace Connecter.Model
{
    public class MergeRepositoriesResult : RepositoryActionResult<MergeRepositoriestStatus>
    {
        /// <summary>
        /// Private, so the two factories are the only entry points and the status always comes from
        /// one of them.
        /// </summary>
        private MergeRepositoriesResult(BusinessObjects.IRepository repository, DirectoryPath targetRepositorypath, MergeRepositoriestStatus status) : base (repository, status)
        {
            this.TargetRepositoryPath = targetRepositorypath;
        }

        public static MergeRepositoriesResult Successful(BusinessObjects.IRepository repository, DirectoryPath targetRepositoryPath)
        {
            return new MergeRepositoriesResult(repository, targetRepositoryPath, MergeRepositoriestStatus.Successful);
        }

        public static MergeRepositoriesResult Failed(BusinessObjects.IRepository repository, DirectoryPath targetRepositoryPath, string errorMessage, MergeRepositoriestStatus status)
        {
            return new MergeRepositoriesResult(repository, targetRepositoryPath, status) { ErrorMessage = errorMessage };
        }

        public bool HasFailed
        {
            get
            {
                // Defined as the negation of IsSuccessful, so every status other than Successful
                // counts as failed.
                return !this.IsSuccessful;
            }
        }

        public bool IsSuccessful
        {
            get
            {
                return this.Status == MergeRepositoriestStatus.Successful;
            }
        }

        public string ErrorMessage { get; private set; }

        public DirectoryPath TargetRepositoryPath { get; private set; }

        public override string ToString()
        {
            // Joins the four values with commas; on success the last slot prints empty because
            // ErrorMessage is null.
            return $"{Repository}, {TargetRepositoryPath}, {Status}, {ErrorMessage}";
        }
    }
}
