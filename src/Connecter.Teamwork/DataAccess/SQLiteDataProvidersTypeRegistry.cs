/*
 * Lists the data provider types that a serverless workspace registers, parallel to the PostgreSQL
 * registry. It has the same 19 entries, with ServerlessWorkspaceEventsDataProvider in place of the
 * hosted events provider. The two custom property providers appear in the opposite order from that
 * registry.
 */
using System;

using Connecter.Teamwork.DataAccess.ServerlessWorkspace;

namespace Connecter.Teamwork.DataAccess
{
    internal static class SQLiteDataProvidersTypeRegistry
    {
        #region Properties

        public static Type[] Types
        {
            get
            {
                // Unqualified names are looked up first in the enclosing
                // Connecter.Teamwork.DataAccess namespace and only then in the imported
                // ServerlessWorkspace namespace. The full qualification on most entries is
                // therefore what forces the ServerlessWorkspace versions.
                // RootRepositoriesDataProvider and TagsDataProvider are left unqualified, so they
                // resolve by that lookup order. A new array is built on every access.
                return new Type[]
                           {
                               typeof(RootRepositoriesDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.RepositoryAttributesDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.LocalRepositoryAttributesDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.SharedRepositoryAttributesDataProvider),
                               typeof(TagsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.TagAttributesDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemPreviewsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemAttributesDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemVersionsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemVersionCommentsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemCollectionsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemsCollectionGroupsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.CustomPropertyInstancesDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.CustomPropertyDefinitionsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.DynamicSubsetsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ServerlessWorkspaceEventsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemFeedbackContextsDataProvider),
                               typeof(Connecter.Teamwork.DataAccess.ServerlessWorkspace.ItemVersionFeedbackContextsDataProvider)
                           };
            }
        }

        #endregion
    }
}
