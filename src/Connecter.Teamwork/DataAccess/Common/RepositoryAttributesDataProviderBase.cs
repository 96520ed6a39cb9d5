/*
 * Presents a local and a shared attribute store as one IRepositoryAttributesDataProvider. The
 * constructor gets both stores from abstract factory methods, and the workspace lifecycle calls
 * (Initialize, SavingChanges, ChangesSaved, SavingChangesFailed, DisposingContext) are forwarded
 * to both, local first. Single-entity writes and delete-by-key go to one store, chosen by the
 * workspace's AttributesRoute for the attribute key. Reads query both stores and keep only the
 * rows found in the store their key routes to. Higher-level queries reuse the same helpers as the
 * single-store providers but pass this composite, so they see the routed view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.DataAccess.Common
{
    internal abstract class RepositoryAttributesDataProviderBase : ITeamworkWorkspaceDataProvider, IRepositoryAttributesDataProvider
    {
        /// <summary>
        /// Both inner providers belong to this composite, are created once in the constructor and
        /// receive every lifecycle call.
        /// </summary>
        private readonly LocalOrSharedRepositoryAttributesDataProviderBase mLocalAttributesDataProvider;
        private readonly LocalOrSharedRepositoryAttributesDataProviderBase mSharedAttributesDataProvider;
        /// <summary>
        /// Null until Initialize runs, and every routing decision reads it, so any query or write
        /// made before Initialize fails with a NullReferenceException.
        /// </summary>
        private IWorkspaceOperationContext mWorkspaceContext;

        /// <summary>
        /// Read on every call rather than cached, so it always reflects the context's current
        /// route.
        /// </summary>
        private AttributesRoute AttributesRoute
        {
            get { return mWorkspaceContext.RepositoryAttributesRoute; }
        }

        public TargetResources TargetResources
        {
            // Declares access to both stores, matching the two inner providers.
            get { return TargetResources.LocalAndSharedAttributes; }
        }

        public bool HandlesResourceAccess
        {
            get { return true; }
        }

        public double SavingChangesOrderingPriority
        {
            get { return DataProviderSavingChangedOrderingPriorities.RepositoryAttributes; }
        }

        /// <summary>
        /// The factory methods are virtual calls made during base construction, so their
        /// implementations run before any derived constructor body and must not rely on state that
        /// body sets.
        /// </summary>
        public RepositoryAttributesDataProviderBase()
        {
            mLocalAttributesDataProvider = CraeteLocalAttributesProvider();
            mSharedAttributesDataProvider = CraeteSharedAttributesProvider();
        }

        protected abstract LocalOrSharedRepositoryAttributesDataProviderBase CraeteLocalAttributesProvider();
        protected abstract LocalOrSharedRepositoryAttributesDataProviderBase CraeteSharedAttributesProvider();

        /// <summary>
        /// The context is stored first and then the same context is given to both inner providers,
        /// so routing and storage work against one workspace operation.
        /// </summary>
        void ITeamworkWorkspaceDataProvider.Initialize(IWorkspaceOperationContext workspaceContext)
        {
            mWorkspaceContext = workspaceContext;

            mLocalAttributesDataProvider.Initialize(workspaceContext);
            mSharedAttributesDataProvider.Initialize(workspaceContext);
        }

        /// <summary>
        /// Here and in the other lifecycle forwards, the local store is always handled before the
        /// shared one.
        /// </summary>
        void ITeamworkWorkspaceDataProvider.SavingChanges()
        {
            mLocalAttributesDataProvider.SavingChanges();
            mSharedAttributesDataProvider.SavingChanges();
        }

        void ITeamworkWorkspaceDataProvider.ChangesSaved()
        {
            mLocalAttributesDataProvider.ChangesSaved();
            mSharedAttributesDataProvider.ChangesSaved();
        }

        void ITeamworkWorkspaceDataProvider.SavingChangesFailed()
        {
            mLocalAttributesDataProvider.SavingChangesFailed();
            mSharedAttributesDataProvider.SavingChangesFailed();
        }

        void ITeamworkWorkspaceDataProvider.DisposingContext()
        {
            mLocalAttributesDataProvider.DisposingContext();
            mSharedAttributesDataProvider.DisposingContext();
        }

        /// <summary>
        /// The helpers receive this composite rather than an inner store, so their lookups go
        /// through the routed Find and FirstOrDefault below.
        /// </summary>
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

        /// <summary>
        /// Both stores are loaded in full before filtering; rows whose key now routes to the other
        /// store are dropped, not merged.
        /// </summary>
        public IEnumerable<RepositoryAttribute> GetAll()
        {
            var localAttributes = mLocalAttributesDataProvider.GetAll();
            var sharedAttributes = mSharedAttributesDataProvider.GetAll();
            return RouteAttributes(localAttributes, sharedAttributes);
        }

        public IEnumerable<RepositoryAttribute> Find(Expression<Func<RepositoryAttribute, bool>> where)
        {
            var localAttributes = mLocalAttributesDataProvider.Find(where);
            var sharedAttributes = mSharedAttributesDataProvider.Find(where);
            return RouteAttributes(localAttributes, sharedAttributes);
        }

        /// <summary>
        /// Both stores are queried even when the first hit would do. If the local hit has a key
        /// routed Shared, the shared store's hit is returned without checking its own route, and it
        /// may be null. If there is no local hit, the shared hit is returned only when its key
        /// routes Shared; otherwise the result is null.
        /// </summary>
        public RepositoryAttribute FirstOrDefault(Expression<Func<RepositoryAttribute, bool>> where)
        {
            var localAttribute = mLocalAttributesDataProvider.FirstOrDefault(where);
            var sharedAttribute = mSharedAttributesDataProvider.FirstOrDefault(where);

            if (localAttribute != null)
            {
                return ((AttributesRoute.GetDestinationFor(localAttribute.Attribute) == AttributesDestination.Local)
                    ? localAttribute
                    : sharedAttribute);
            }

            if ((sharedAttribute != null) && (AttributesRoute.GetDestinationFor(sharedAttribute.Attribute) == AttributesDestination.Shared))
            {
                return sharedAttribute;
            }

            return null;
        }

        /// <summary>
        /// Counts only routed rows because it materializes Find, so rows left in the other store
        /// are not counted.
        /// </summary>
        public int Count(Expression<Func<RepositoryAttribute, bool>> where)
        {
            return Find(where).Count();
        }

        public bool Exists(Expression<Func<RepositoryAttribute, bool>> where)
        {
            return FirstOrDefault(where) != null;
        }

        /// <summary>
        /// Any key not routed Shared goes to the local store, so local is the default destination.
        /// </summary>
        public void Delete(RepositoryAttribute entity)
        {
            if (AttributesRoute.GetDestinationFor(entity.Attribute) == AttributesDestination.Shared)
            {
                mSharedAttributesDataProvider.Delete(entity);
            }
            else
            {
                mLocalAttributesDataProvider.Delete(entity);
            }
        }

        public void Delete(IEnumerable<RepositoryAttribute> entities)
        {
            foreach (var entity in entities)
            {
                Delete(entity);
            }
        }

        public bool HasParentWithAttribute(DirectoryPath repositoryPath, int attribute)
        {
            return RepositoriesQueryUtils.HasParentWithAttribute(this, repositoryPath, attribute);
        }

        public RepositoryAttribute AddOrUpdateAttribute(IRepository repository, int attribute, string value)
        {
            return RepositoryCommandUtils.AddOrUpdateAttribute(this, repository, attribute, value);
        }

        /// <summary>
        /// Deleting by key touches only the store the key routes to; rows with that key left in the
        /// other store stay.
        /// </summary>
        public IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, int attribute)
        {
            return ((AttributesRoute.GetDestinationFor(attribute) == AttributesDestination.Shared) ?
                mSharedAttributesDataProvider.DeleteAttributes(repositoryPath, attribute) :
                mLocalAttributesDataProvider.DeleteAttributes(repositoryPath, attribute));
        }

        /// <summary>
        /// Here both stores delete, so rows in the non-routed store are removed too, yet the result
        /// lists only the routed ones. Example: a key routed Shared found in both stores is deleted
        /// from both but reported once, from the shared store.
        /// </summary>
        public IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            var localAttributes = mLocalAttributesDataProvider.DeleteAttributes(repositoryPath, includeSubrepositories);
            var sharedAttributes = mSharedAttributesDataProvider.DeleteAttributes(repositoryPath, includeSubrepositories);

            return RouteAttributes(localAttributes, sharedAttributes);
        }

        public IEnumerable<RepositoryAttribute> DeleteAttributesFromChildren(DirectoryPath repositoryPath, int attribute)
        {
            return RepositoryCommandUtils.DeleteAttributesFromChildren(this, repositoryPath, attribute);
        }

        /// <summary>
        /// Both stores rewrite their paths so that no row keeps the old path; only routed rows are
        /// returned.
        /// </summary>
        public IEnumerable<RepositoryAttribute> UpdateAttributesFullPaths(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            var localAttributes = mLocalAttributesDataProvider.UpdateAttributesFullPaths(oldRepositoryPath, newRepositoryPath);
            var sharedAttributes = mSharedAttributesDataProvider.UpdateAttributesFullPaths(oldRepositoryPath, newRepositoryPath);

            return RouteAttributes(localAttributes, sharedAttributes);
        }

        public IEnumerable<RepositoryAttribute> TransferAttributes(DirectoryPath repoPath, DirectoryPath targetRepoPath)
        {
            var localAttributes = mLocalAttributesDataProvider.TransferAttributes(repoPath, targetRepoPath);
            var sharedAttributes = mSharedAttributesDataProvider.TransferAttributes(repoPath, targetRepoPath);

            return RouteAttributes(localAttributes, sharedAttributes);
        }

        /// <summary>
        /// Add and Attach follow the same rule as Delete: keys routed Shared go to the shared
        /// store, and all others go to local.
        /// </summary>
        public void Add(RepositoryAttribute entity)
        {
            if (AttributesRoute.GetDestinationFor(entity.Attribute) == AttributesDestination.Shared)
            {
                mSharedAttributesDataProvider.Add(entity);
            }
            else
            {
                mLocalAttributesDataProvider.Add(entity);
            }
        }

        public void Attach(RepositoryAttribute entity)
        {
            if (AttributesRoute.GetDestinationFor(entity.Attribute) == AttributesDestination.Shared)
            {
                mSharedAttributesDataProvider.Attach(entity);
            }
            else
            {
                mLocalAttributesDataProvider.Attach(entity);
            }
        }

        public void Attach(IEnumerable<RepositoryAttribute> entities)
        {
            foreach (var entity in entities)
            {
                Attach(entity);
            }
        }

        /// <summary>
        /// Builds a new list with local rows first and then shared rows. A local row is kept only
        /// if its key routes Local, and a shared row only if its key routes Shared. The route is
        /// checked for each row, so changing a key's destination hides existing rows without moving
        /// them.
        /// </summary>
        private IEnumerable<RepositoryAttribute> RouteAttributes(IEnumerable<RepositoryAttribute> localAttributes, IEnumerable<RepositoryAttribute> sharedAttributes)
        {
            var routedAttributes = new List<RepositoryAttribute>();

            foreach (var localAttribute in localAttributes)
            {
                if (AttributesRoute.GetDestinationFor(localAttribute.Attribute) == AttributesDestination.Local)
                {
                    routedAttributes.Add(localAttribute);
                }
            }

            foreach (var sharedAttribute in sharedAttributes)
            {
                if (AttributesRoute.GetDestinationFor(sharedAttribute.Attribute) == AttributesDestination.Shared)
                {
                    routedAttributes.Add(sharedAttribute);
                }
            }

            return routedAttributes;
        }
    }
}
