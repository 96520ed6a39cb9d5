/*
 * Serves repository attributes from one backing store, local or shared, by passing each query and
 * command to RepositoriesQueryUtils or RepositoryCommandUtils with this provider as the data
 * source, so those helpers read and write through this provider's own query and change-tracking
 * members. Subclasses choose the store through the TargetResources passed to the constructor, and
 * they may override the virtual transfer, path-update and subtree-delete commands.
 * AddWorkspaceEvents turns pending added, deleted and value-modified color attributes into
 * workspace events, so it must run while those change sets are still filled.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.Common
{
    internal abstract class LocalOrSharedRepositoryAttributesDataProviderBase : CommonDataProviderBase<RepositoryAttribute>, IRepositoryAttributesDataProvider
    {
        /// <summary>
        /// The target tells the common base which storage resource this provider reads and writes.
        /// </summary>
        protected LocalOrSharedRepositoryAttributesDataProviderBase(TargetResources target)
            : base(target)
        {
        }

        public bool HasParentWithAttribute(DirectoryPath repositoryPath, int attribute)
        {
            return RepositoriesQueryUtils.HasParentWithAttribute(this, repositoryPath, attribute);
        }

        public IEnumerable<RepositoryAttribute> FindAttributes(DirectoryPath repositoryPath, int attribute, bool includeSubrepositories)
        {
            return RepositoriesQueryUtils.FindAttributesFromRepository(this, repositoryPath, attribute, includeSubrepositories);
        }

        public IEnumerable<RepositoryAttribute> FindAttributes(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            return RepositoriesQueryUtils.FindAttributesFromRepository(this, repositoryPath, includeSubrepositories);
        }

        public IEnumerable<RepositoryAttribute> FindAttributes(IEnumerable<IRepository> repositories)
        {
            return RepositoriesQueryUtils.FindAttributes(this, repositories);
        }

        public IEnumerable<RepositoryAttribute> FindAttributes(IEnumerable<DirectoryPath> repositoryPaths)
        {
            return RepositoriesQueryUtils.FindAttributes(this, repositoryPaths);
        }

        public RepositoryAttribute AddOrUpdateAttribute(IRepository repository, int attribute, string value)
        {
            return RepositoryCommandUtils.AddOrUpdateAttribute(this, repository, attribute, value);
        }

        /// <summary>
        /// Virtual so that a store can change which rows move between repository paths; by default
        /// the command helper makes that choice.
        /// </summary>
        public virtual IEnumerable<RepositoryAttribute> TransferAttributes(DirectoryPath repoPath, DirectoryPath targetRepoPath)
        {
            return RepositoryCommandUtils.TransferRepositoryAttributes(this, repoPath, targetRepoPath);
        }

        public virtual IEnumerable<RepositoryAttribute> UpdateAttributesFullPaths(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            return RepositoryCommandUtils.UpdateRepositoryAttributesFullPaths(this, oldRepositoryPath, newRepositoryPath);
        }

        public IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, int attributeKey)
        {
            return RepositoryCommandUtils.DeleteAttributeFromRepository(this, repositoryPath, attributeKey);
        }

        /// <summary>
        /// Virtual like UpdateAttributesFullPaths, so a subclass can replace the helper and act on
        /// rows that its filtered query set would hide.
        /// </summary>
        public virtual IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            return RepositoryCommandUtils.DeleteAttributesFromRepository(this, repositoryPath, includeSubrepositories);
        }

        public IEnumerable<RepositoryAttribute> DeleteAttributesFromChildren(DirectoryPath repositoryPath, int attribute)
        {
            return RepositoryCommandUtils.DeleteAttributesFromChildren(this, repositoryPath, attribute);
        }

        /// <summary>
        /// Each color attribute yields one RepositoryColorChangedWorkspaceEvent: added and modified
        /// ones carry their current value, and deleted ones carry an empty string so listeners can
        /// clear the color. Attributes with any other key raise no event.
        /// </summary>
        protected void AddWorkspaceEvents()
        {
            foreach (var repAttribute in AddedEntities)
            {
                if (repAttribute.Attribute == RepositoryAttributeKeys.Color)
                {
                    var workspaceEvent = new RepositoryColorChangedWorkspaceEvent(repAttribute.FullPath, repAttribute.Value);
                    AddWorkspaceEvent(workspaceEvent);
                }
            }

            foreach (var repAttribute in DeletedEntities)
            {
                if (repAttribute.Attribute == RepositoryAttributeKeys.Color)
                {
                    var workspaceEvent = new RepositoryColorChangedWorkspaceEvent(repAttribute.FullPath, string.Empty);
                    AddWorkspaceEvent(workspaceEvent);
                }
            }

            // Only entities whose Value property changed are picked up, so a color attribute whose
            // path alone changed raises no event here. The cast expects every tracked entity to be
            // a RepositoryAttribute.
            var modifiedEntities = GetModifiedEntities(RepositoryAttributeProperties.Value)
                .Select(e => (RepositoryAttribute)e.Entity);

            foreach (var repAttribute in modifiedEntities)
            {
                if (repAttribute.Attribute == RepositoryAttributeKeys.Color)
                {
                    var workspaceEvent = new RepositoryColorChangedWorkspaceEvent(repAttribute.FullPath, repAttribute.Value);
                    AddWorkspaceEvent(workspaceEvent);
                }
            }
        }
    }
}
