/*
 * Search plugin for free-text search in its group. It targets every item, clears the group's
 * search string on reset, and leaves the actual matching to the group's search string.
 */
namespace Connecter.Model.ItemsFilters
{
    using Connecter.Model.BusinessObjects;

    internal class DefaultItemsSearchFilter : ItemsFilterPluginBase
    {
        public const string FilterID = "Connecter.Model.ItemsFilters.DefaultItemsSearchFilter";

        #region public properties

        public override FilterPluginType FilterPluginType => FilterPluginType.Search;

        #endregion

        public DefaultItemsSearchFilter(SearchItemsFilterGroup group)
            : base(group, FilterID)
        {
            DisplayName = "default search filter";

            OrderingPriority = 100;
        }

        public override void Reset()
        {
            ((SearchItemsFilterGroup)mGroup).SearchString = string.Empty;
        }

        public override void AttachToContainer(IItemsContainer container)
        {
        }

        public override void DetachFromContainer()
        {
        }

        /// <summary>
        /// Returns true for any item, because which items match is decided by the group's search
        /// string, not here.
        /// </summary>
        protected override bool TargetsItemCore(IBaseItem item)
        {
            return true;
        }
    }
}
