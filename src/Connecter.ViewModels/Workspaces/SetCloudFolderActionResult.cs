/*
 * Reports the outcome of setting a cloud folder as a status plus, on success, the repository. The
 * private constructor and private setters force creation through the three factories. Only
 * Successful fills CloudRepository, and Failed and Canceled leave it null.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Workspaces
{
    internal class SetCloudFolderActionResult
    {
        public static SetCloudFolderActionResult Failed()
        {
            return new SetCloudFolderActionResult()
            {
                Status = WorkspaceActionResult.Failed
            };
        }

        public static SetCloudFolderActionResult Canceled()
        {
            return new SetCloudFolderActionResult()
            {
                Status = WorkspaceActionResult.Canceled
            };
        }

        /// <summary>
        /// The repository is stored as passed, without a null check.
        /// </summary>
        public static SetCloudFolderActionResult Successful(IRepository repository)
        {
            return new SetCloudFolderActionResult()
            {
                Status = WorkspaceActionResult.Successful,
                CloudRepository = repository
            };
        }

        public IRepository CloudRepository { get; private set; }

        public WorkspaceActionResult Status { get; private set; }

        private SetCloudFolderActionResult()
        {
        }
    }
}
