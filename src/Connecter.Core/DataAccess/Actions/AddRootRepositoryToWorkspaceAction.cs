/*
 * Adds a repository as a workspace root through the providers of one workspace command context.
 * Execute refuses the path when it lies under an existing root or already is a root. Otherwise it
 * stores the root, optionally tags it as a cloud folder, and removes the roots that
 * FindSubrepositoriesOf reports under the new one. The result carries the directory paths of those
 * removed roots.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.DataAccess.Actions
{
    internal class AddRootRepositoryToWorkspaceAction
    {
        private readonly IWorkspaceCommandContext mCmdCtx;
        private readonly AddRootRepositoryToWorkspaceActionParams mParams;

        /// <summary>
        /// Both provider properties ask the context again on every access rather than caching a
        /// provider.
        /// </summary>
        private IRootRepositoriesDataProvider RootRepositoriesDataProvider { get { return mCmdCtx.RootRepositoriesProvider(); } }
        private IRepositoryAttributesDataProvider RrepositoryAttributesDataProvider { get { return mCmdCtx.RepositoryAttributesProvider(); } }

        public AddRootRepositoryToWorkspaceAction(IWorkspaceCommandContext cmdCtx, AddRootRepositoryToWorkspaceActionParams prms)
        {
            mCmdCtx = cmdCtx;
            mParams = prms;
        }

        public AddRootRepositoryToWorkspaceResult Execute()
        {
            // Both rejections return the same AlreadyExists result, so callers cannot tell a
            // nested path from an exact duplicate.
            if (IsSubrepositoryOfExistingRoot())
            {
                return AddRootRepositoryToWorkspaceResult.AlreadyExists();
            }

            var rootExists = RootRepositoriesDataProvider.ExistsWithPath(mParams.RepositoryPath);
            if (rootExists)
            {
                return AddRootRepositoryToWorkspaceResult.AlreadyExists();
            }

            var addedDirectories = AddToWorkspace();

            return AddRootRepositoryToWorkspaceResult.Successful(addedDirectories);
        }
        
        /// <summary>
        /// Excluding the exact match leaves an identical path to the ExistsWithPath check in
        /// Execute. When an existing root's encoded path is a prefix of the new one, for example a
        /// root P and a new path P followed by more segments, StartsWith matches and the add is
        /// refused.
        /// </summary>
        private bool IsSubrepositoryOfExistingRoot()
        {
            // A prefix test on encoded paths: they end with a separator, so a sibling that shares
            // a prefix doesn't match.
            return RootRepositoriesDataProvider.Exists(r => !mParams.RepositoryPath.FullPathEnc.Equals(r.FullPathEnc) &&
                                                            mParams.RepositoryPath.FullPathEnc.StartsWith(r.FullPathEnc));
        }

        private DirectoryPath[] AddToWorkspace()
        {
            // The new root is stored before the nested roots are looked up and deleted, and both
            // steps run in the same command context.
            AddRepositoryAsRoot();

            var deletedRepositoryRoots = DeleteAnyRootsThatAreSubrepositoriesOfNewRoot();
            return deletedRepositoryRoots.Select(r => r.GetDirectoryPath()).ToArray();
        }

        private void AddRepositoryAsRoot()
        {
            RootRepositoriesDataProvider.Add(new RepositoryEntity(mParams.RepositoryPath));
            if (mParams.IsCloudFolder)
            {
                var repositoryAttribute = RepositoryAttribute.BooleanAttribute(mParams.RepositoryPath, RepositoryAttributeKeys.CloudFolder, true);
                RrepositoryAttributesDataProvider.Add(repositoryAttribute);
            }
        }

        private IEnumerable<RepositoryEntity> DeleteAnyRootsThatAreSubrepositoriesOfNewRoot()
        {
            var foundEnities = RootRepositoriesDataProvider.FindSubrepositoriesOf(mParams.RepositoryPath);
            RootRepositoriesDataProvider.Delete(foundEnities);
            return foundEnities;
        }
    }
}
