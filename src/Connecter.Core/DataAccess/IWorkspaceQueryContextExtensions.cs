/*
 * Gives IWorkspaceQueryContext one named shortcut for each read-only data provider. Each shortcut
 * forwards to the context's generic GetDataProvider, passing the provider interface as the type
 * argument. The shortcuts add no caching, checks or fallbacks. What comes back, including for a
 * provider the context cannot supply, is whatever GetDataProvider returns. Callers can write
 * context.TagsProvider() instead of spelling out the generic call with the full interface name.
 */
using Connecter.Components.Feedback;
using Connecter.Teamwork.DataAccess;

namespace Connecter.DataAccess
{
    public static class IWorkspaceQueryContextExtensions
    {
        /// <summary>
        /// Every method in this class has the same shape: an extension on the context, one generic
        /// call, and nothing else. A new provider needs just one more method of this form.
        /// </summary>
        public static IReadOnlyRootRepositoriesDataProvider RootRepositoriesProvider(this IWorkspaceQueryContext context)
        {
            return context.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>();
        }

        public static IReadOnlyRepositoryAttributesDataProvider RepositoryAttributesProvider(this IWorkspaceQueryContext context)
        {
            return context.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>();
        }

        public static IReadOnlyTagsDataProvider TagsProvider(this IWorkspaceQueryContext context)
        {
            return context.GetDataProvider<IReadOnlyTagsDataProvider>();
        }

        public static IReadOnlyTagAttributesDataProvider TagAttributesProvider(this IWorkspaceQueryContext context)
        {
            return context.GetDataProvider<IReadOnlyTagAttributesDataProvider>();
        }

        /// <summary>
        /// Each call asks the context again. Code that uses a provider many times in a loop can
        /// keep the result in a local variable instead of repeating the lookup.
        /// </summary>
        public static IReadOnlyItemsDataProvider ItemsProvider(this IWorkspaceQueryContext context)
        {
            return context.GetDataProvider<IReadOnlyItemsDataProvider>();
        }

        public static IReadOnlyItemPreviewsDataProvider ItemPreviewsProvider(this IWorkspaceQueryContext context)
        {
            return context.GetDataProvider<IReadOnlyItemPreviewsDataProvider>();
        }

        public static IReadOnlyItemAttributesDataProvider ItemAttributesProvider(this IWorkspaceQueryContext context)
        {
            return context.GetDataProvider<IReadOnlyItemAttributesDataProvider>();
        }

        public static IReadOnlyItemVersionsDataProvider ItemVersionsProvider(this IWorkspaceQueryContext context)
        {
            return context.GetDataProvider<IReadOnlyItemVersionsDataProvider>();
        }

        /// <summary>
        /// From here on the parameter is named ctx instead of context. Some method names end in
        /// DataProvider while earlier ones end in Provider. Behaviour is the same either way.
        /// </summary>
        public static IReadOnlyItemVersionCommentsDataProvider ItemVersionCommentsProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyItemVersionCommentsDataProvider>();
        }

        public static IReadOnlyDynamicSubsetsDataProvider DynamicSubsetsDataProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyDynamicSubsetsDataProvider>();
        }

        public static IReadOnlyItemsCollectionsDataProvider ItemsCollectionsDataProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyItemsCollectionsDataProvider>();
        }

        public static IReadOnlyItemsCollectionGroupsDataProvider ItemsCollectionGroupsDataProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyItemsCollectionGroupsDataProvider>();
        }

        public static IReadOnlyCustomPropertyDefinitionsDataProvider CustomPropertyDefinitionsDataProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyCustomPropertyDefinitionsDataProvider>();
        }

        public static IReadOnlyCustomPropertyInstancesDataProvider CustomPropertyInstancesDataProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyCustomPropertyInstancesDataProvider>();
        }

        /// <summary>
        /// Returns the item-level feedback contexts provider. VersionFeedbackContextsDataProvider
        /// below returns the item-version-level one.
        /// </summary>
        public static IReadOnlyItemFeedbackContextsDataProvider ItemFeedbackContextsDataProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyItemFeedbackContextsDataProvider>();
        }

        /// <summary>
        /// The method name leaves out the Item part of the interface it returns,
        /// IReadOnlyItemVersionFeedbackContextsDataProvider. To find its callers, search for the
        /// method name, not the interface name.
        /// </summary>
        public static IReadOnlyItemVersionFeedbackContextsDataProvider VersionFeedbackContextsDataProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyItemVersionFeedbackContextsDataProvider>();
        }

        public static IReadOnlyWorkspaceEventsDataProvider WorkspaceEventsDataProvider(this IWorkspaceQueryContext ctx)
        {
            return ctx.GetDataProvider<IReadOnlyWorkspaceEventsDataProvider>();
        }
    }
}
