/*
 * Targets items whose HasFeedback flag is set. It gives AdditionalItemsFilterBase the target test,
 * an icon resource, the item property name and an ordering priority of 67.5, and uses
 * DummyDynamicFilterEntry, so it has no real dynamic entries.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    internal class ByHasFeedbackItemsFilter : AdditionalItemsFilterBase<DummyDynamicFilterEntry, AdditionalFilterContainerChange>
    {
        public const string FilterID = "eab7525f-8918-4790-9680-319526996681";

        public override string IconResourceName => "FeedbackPanelIconGeometry";

        protected override string ItemPropertyName => "HasFeedback";

        public ByHasFeedbackItemsFilter(ItemsFiltersPluginGroupBase group, IDispatcherService dispatcher)
            : base(group, dispatcher, FilterID, "Feedback", "Filter assets with feedback", false)
        {
            OrderingPriority = 67.5;
        }

        protected override bool TargetsItemCore(IBaseItem item)
        {
            return item.HasFeedback;
        }
    }
}
