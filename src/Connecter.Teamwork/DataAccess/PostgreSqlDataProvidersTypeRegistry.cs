/*
 * Lists the data provider types that a PostgreSQL-hosted workspace registers. Unqualified names
 * are looked up in Connecter.Teamwork.DataAccess before the imported HostedWorkspace namespace.
 * That is how HostedWorkspaceEventsDataProvider gets picked up.
 */
using System;

using Connecter.Teamwork.DataAccess.HostedWorkspace;

namespace Connecter.Teamwork.DataAccess
{
    internal static class PostgreSqlDataProvidersTypeRegistry
    {
        #region Properties

        public static Type[] Types
        {
            get
            {
                // A new array is built on every access, so a caller that changes its copy does not
                // affect other callers. The list holds 19 types.
                return new Type[]
                {
                    typeof(RootRepositoriesDataProvider),
                    typeof(RepositoryAttributesDataProvider),
                    typeof(LocalRepositoryAttributesDataProvider),
                    typeof(SharedRepositoryAttributesDataProvider),
                    typeof(TagsDataProvider),
                    typeof(TagAttributesDataProvider),
                    typeof(ItemsDataProvider),
                    typeof(ItemPreviewsDataProvider),
                    typeof(ItemAttributesDataProvider),
                    typeof(ItemVersionsDataProvider),
                    typeof(ItemVersionCommentsDataProvider),
                    typeof(ItemCollectionsDataProvider),
                    typeof(ItemsCollectionGroupsDataProvider),
                    typeof(CustomPropertyDefinitionsDataProvider),
                    typeof(CustomPropertyInstancesDataProvider),
                    typeof(DynamicSubsetsDataProvider),
                    typeof(HostedWorkspaceEventsDataProvider),
                    typeof(ItemFeedbackContextsDataProvider),
                    typeof(ItemVersionFeedbackContextsDataProvider)
                };
            }
        }

        #endregion
    }
}
