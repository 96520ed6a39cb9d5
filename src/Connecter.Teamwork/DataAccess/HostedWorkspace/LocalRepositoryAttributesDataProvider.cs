/*
 * Local attribute store for hosted workspaces, scoped to the active user: its queryable set yields
 * only rows whose UserID matches that user, and new rows are stamped with that user's ID. Path
 * rewrites and subtree deletes work instead on every user's rows that have a nonzero UserID, so
 * other users' local attributes follow a moved or deleted repository. The list these methods
 * return is still narrowed to the active user.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess.Common;

namespace Connecter.Teamwork.DataAccess.HostedWorkspace
{
    [Export(typeof(IReadOnlyLocalRepositoryAttributesDataProvider))]
    [Export(typeof(ILocalRepositoryAttributesDataProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class LocalRepositoryAttributesDataProvider : LocalOrSharedRepositoryAttributesDataProviderBase, ILocalRepositoryAttributesDataProvider
    {
        /// <summary>
        /// Set in OnInitialized; until then the user filter and OnAddingEntity cannot run.
        /// </summary>
        private IHostedTeamworkWorkspaceUser mActiveUser;

        protected override IQueryable<RepositoryAttribute> QueryableSet
        {
            get { return base.QueryableSet.Where(a => (a.UserID == mActiveUser.ID)); }
        }

        public override double SavingChangesOrderingPriority
        {
            get
            {
                return DataProviderSavingChangedOrderingPriorities.RepositoryAttributes;
            }
        }

        public LocalRepositoryAttributesDataProvider()
            : base(TargetResources.LocalDatabase)
        {
        }

        public override IEnumerable<RepositoryAttribute> UpdateAttributesFullPaths(DirectoryPath oldRepositoryPath, DirectoryPath newRepositoryPath)
        {
            // includeSubrepositories is forced on so that rows on nested repositories move with
            // their parent, for every user.
            var attributes = GetAttributesFromAllUsers(oldRepositoryPath.FullPathEnc, includeSubrepositories: true);

            foreach (var attribute in attributes)
            {
                var fullPath = attribute.GetDirectoryPath().ReplaceDirectory(oldRepositoryPath, newRepositoryPath);
                attribute.ChangePath(fullPath);
            }

            // The result is filtered after repathing, so callers see only the active user's rows
            // even though all matching rows were changed.
            return attributes.Where(a => a.UserID == mActiveUser.ID).ToArray();
        }

        public override IEnumerable<RepositoryAttribute> DeleteAttributes(DirectoryPath repositoryPath, bool includeSubrepositories)
        {
            var attributes = GetAttributesFromAllUsers(repositoryPath.FullPathEnc, includeSubrepositories);
            // Every user's matching rows are deleted, then only the active user's are reported.
            Delete(attributes);

            return attributes.Where(a => a.UserID == mActiveUser.ID).ToArray();
        }

        public override IEnumerable<RepositoryAttribute> TransferAttributes(DirectoryPath repoPath, DirectoryPath targetRepoPath)
        {
            return base.TransferAttributes(repoPath, targetRepoPath);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            mActiveUser = (IHostedTeamworkWorkspaceUser)TeamworkAccessData.User;
        }

        protected override void OnAddingEntity(RepositoryAttribute entity)
        {
            base.OnAddingEntity(entity);

            // Fill user ID of new RepositoryAttribute
            entity.UserID = mActiveUser.ID;
        }

        /// <summary>
        /// Queries the unfiltered base set to reach all users and skips rows with UserID 0. The
        /// path test runs once in the store query and again through IsValid on the loaded entities.
        /// In subtree mode it is a plain StartsWith text prefix test on the encoded path; otherwise
        /// it is an exact match.
        /// </summary>
        private RepositoryAttribute[] GetAttributesFromAllUsers(string repositoryFullPathEnc, bool includeSubrepositories)
        {
            if (includeSubrepositories)
            {
                return base.QueryableSet
                    .Where(a => ((a.UserID != 0) && a.FullPathEnc.StartsWith(repositoryFullPathEnc)))
                    .AsEnumerable()
                    .Where(e => IsValid(e, a => a.FullPathEnc.StartsWith(repositoryFullPathEnc)))
                    .ToArray();
            }

            return base.QueryableSet
                .Where(a => ((a.UserID != 0) && (a.FullPathEnc == repositoryFullPathEnc)))
                .AsEnumerable()
                .Where(e => IsValid(e, a => a.FullPathEnc == repositoryFullPathEnc))
                .ToArray();
        }
    }
}
