/*
 * Outcome of renaming a repository directory. Unlike the sibling result types, it has a public
 * constructor and no factories, so each caller supplies the status and message directly. Success
 * is only the Successful status.
 */
using Connecter.IO;

namespace Connecter.Model
{
    public class RenameRepositoryInFSResult : RepositoryActionResult<RenameRepositoryInFSStatus>
    {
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
                return this.Status == RenameRepositoryInFSStatus.Successful;
            }
        }

        public DirectoryName NewName { get; private set; }

        public string ErrorMessage { get; private set;  }

        /// <summary>
        /// Stores newName and errorMessage as given; nothing here ties a non-null message to a
        /// failed status.
        /// </summary>
        public RenameRepositoryInFSResult(BusinessObjects.IRepository repository, DirectoryName newName, string errorMessage, RenameRepositoryInFSStatus status) : base(repository, status)
        {
            this.NewName = newName;
            this.ErrorMessage = errorMessage;
        }
    }
}
