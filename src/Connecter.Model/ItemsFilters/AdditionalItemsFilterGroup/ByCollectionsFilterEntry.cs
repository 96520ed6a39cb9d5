/*
 * One selectable filter entry per collection. BackgroundItemsCount changes during background
 * passes, and the notifying ItemsCount is copied from it on the main thread. Activate and
 * Deactivate go through the owning filter's active set.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    using Connecter.Model.BusinessObjects;


    internal class ByCollectionsFilterEntry : AdditonalItemsFilterDynamicEntryBase
    {
        private readonly ByCollectionsFilter mFilter = null;
        private int mBackgroundItemsCount = 0;

        internal IItemsCollection Collection { get; private set; }

        internal int BackgroundItemsCount
        {
            set
            {
                // Negative results clamp to 0; for example, 1 plus a delta of -2 stores 0, which
                // leads to the entry's removal.
                if (value < 0)
                {
                    mBackgroundItemsCount = 0;
                }
                else
                {
                    mBackgroundItemsCount = value;
                }
            }
            get { return mBackgroundItemsCount; }
        }

        public ByCollectionsFilterEntry(ByCollectionsFilter filter, IItemsCollection collection, bool isValid, bool isActive, int itemsCount)
            : base(isValid, isActive)
        {
            mFilter = filter;
            // The name is read once here; RefreshDisplayName reads it again after a rename.
            mDisplayName = collection.Name;
            this.Collection = collection;
            this.mItemsCount = itemsCount;
            this.mBackgroundItemsCount = itemsCount;
        }

        public override void Activate()
        {
            IsActive = true;
            mFilter.ActivateEntries(new ByCollectionsFilterEntry[] { this });
        }

        /// <summary>
        /// Returns false and changes nothing when the entry is already inactive.
        /// </summary>
        public override bool Deactivate()
        {
            if (IsActive)
            {
                IsActive = false;
                mFilter.DeactivateEntries(new ByCollectionsFilterEntry[] { this });
                return true;
            }
            return false;
        }

        internal void RefreshDisplayName()
        {
            this.DisplayName = this.Collection.Name;
        }
    }
}
