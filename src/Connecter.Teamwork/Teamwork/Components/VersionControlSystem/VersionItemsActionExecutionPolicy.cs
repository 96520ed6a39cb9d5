/*
 * Blocks item actions on files that sit in the version control downloads folder but not in any
 * root repository. It only takes part while a downloads folder path is set.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class VersionItemsActionExecutionPolicy : IItemsActionExecutionPolicy
    {
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IRootRepositoriesContainer mRootRepositoriesContainer;

        public bool IsActive
        {
            // With no downloads folder configured the policy is inactive.
            get { return mVersionControlSystem.VersionDownloadsDirectoryPath.IsNotNullOrEmpty(); }
        }

        public VersionItemsActionExecutionPolicy(
            IVersionControlSystem versionControlSystem,
            IRootRepositoriesContainer rootRepositoriesContainer)
        {
            mVersionControlSystem = versionControlSystem;
            mRootRepositoriesContainer = rootRepositoriesContainer;
        }

        public CanExecutionActionOnItemResult CanExecuteActionOn(IBaseItem item, string permissions)
        {
            // Deleting an item from the file system is allowed wherever the item lives, so
            // downloaded files can still be removed.
            if (permissions.IsNotNullOrEmpty() && permissions == ItemPermissions.DeleteItemInFS)
            {
                return CanExecutionActionOnItemResult.CanExecute;
            }

            // Example: with a downloads folder of D, an item in D or below it is refused unless
            // its directory is also a path of a root repository. Items outside D always pass.
            if (!mRootRepositoriesContainer.ContainsPath(item.DirectoryPath) &&
                item.DirectoryPath.IsEqualToOrSubdirectoryOf(mVersionControlSystem.VersionDownloadsDirectoryPath))
            {
                return CanExecutionActionOnItemResult.CannotExecute(
                    "Executing actions on files downloaded in your version control review folder in not allowed");
            }

            return CanExecutionActionOnItemResult.CanExecute;
        }
    }
}
