using Connecter;
using Connecter.Components.Feedback;
using Connecter.Teamwork.DataAccess;


namespace Connecter.DataAccess
{
	/// <summary>
	/// Each helper only fixes the type argument of GetDataProvider; what a missing provider yields
	/// is decided by the context.
	/// </summary>
	public static class IWorkspaceCommandContextExtensions
	{
		/// <summary>
		/// Helper method for providing a strongly typed root repositories provider
		/// </summary>
		public static IRootRepositoriesDataProvider RootRepositoriesProvider(this IWorkspaceCommandContext context)
		{
			// Every method below follows this one-line pattern; a new provider type needs its own
			// method here.
			return context.GetDataProvider<IRootRepositoriesDataProvider>();
		}

		/// <summary>
		/// Helper method for providing a strongly typed repository attributes provider
		/// </summary>
		public static IRepositoryAttributesDataProvider RepositoryAttributesProvider(this IWorkspaceCommandContext context)
		{
			return context.GetDataProvider<IRepositoryAttributesDataProvider>();
		}

		/// <summary>
		/// Helper method for providing a strongly typed tags provider
		/// </summary>
        public static ITagsDataProvider TagsProvider(this IWorkspaceCommandContext context)
		{
			return context.GetDataProvider<ITagsDataProvider>();
		}

		/// <summary>
		/// Helper method for providing a strongly typed tag attributes provider
		/// </summary>
		public static ITagAttributesDataProvider TagAttributesProvider(this IWorkspaceCommandContext context)
		{
			return context.GetDataProvider<ITagAttributesDataProvider>();
		}

		/// <summary>
		/// Helper method for providing a strongly typed repository items provider
		/// </summary>
		public static IItemsDataProvider ItemsProvider(this IWorkspaceCommandContext context)
		{
			return context.GetDataProvider<IItemsDataProvider>();
		}

		/// <summary>
		/// Helper method for providing a strongly typed item previews provider
		/// </summary>
		public static IItemPreviewsDataProvider ItemPreviewsProvider(this IWorkspaceCommandContext context) 
		{
			return context.GetDataProvider<IItemPreviewsDataProvider>();
		}

		/// <summary>
        /// Helper method for providing a strongly typed item attributes provider
		/// </summary>
		public static IItemAttributesDataProvider ItemAttributesProvider(this IWorkspaceCommandContext context)
		{
			return context.GetDataProvider<IItemAttributesDataProvider>();
		}

        /// <summary>
        /// Helper method for providing a strongly typed item versions provider
        /// </summary>
        public static IItemVersionsDataProvider ItemVersionProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<IItemVersionsDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed item version comments provider
        /// </summary>
        public static IItemVersionCommentsDataProvider ItemVersionCommentsProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<IItemVersionCommentsDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed dynamic subsets provider
        /// </summary>
        public static IDynamicSubsetsDataProvider DynamicSubsetsDataProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<IDynamicSubsetsDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed items collections provider
        /// </summary>
        public static IItemsCollectionsDataProvider ItemsCollectionsDataProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<IItemsCollectionsDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed items collection groups provider
        /// </summary>
        public static IItemsCollectionGroupsDataProvider ItemsCollectionGroupsDataProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<IItemsCollectionGroupsDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed custom property definitions provider
        /// </summary>
        public static ICustomPropertyDefinitionsDataProvider CustomPropertyDefinitionsDataProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<ICustomPropertyDefinitionsDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed custom property instances provider
        /// </summary>
        public static ICustomPropertyInstancesDataProvider CustomPropertyInstancesDataProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<ICustomPropertyInstancesDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed item feedback contexts provider
        /// </summary>
        public static IItemFeedbackContextsDataProvider ItemFeedbackContextsDataProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<IItemFeedbackContextsDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed item version feedback contexts provider
        /// </summary>
        public static IItemVersionFeedbackContextsDataProvider VersionFeedbackContextsDataProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<IItemVersionFeedbackContextsDataProvider>();
        }

        /// <summary>
        /// Helper method for providing a strongly typed workspace events provider
        /// </summary>
        public static IWorkspaceEventsDataProvider TeamworkWorkspaceEventsDataProvider(this IWorkspaceCommandContext ctx)
        {
            return ctx.GetDataProvider<IWorkspaceEventsDataProvider>();
        }
    }
}
