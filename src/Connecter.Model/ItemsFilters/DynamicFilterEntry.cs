/*
 * One selectable value of a dynamic filter: an ID, display text, value and ordering priority fixed
 * at construction, plus a live item count and an active flag. Changes to the count and the flag
 * raise property-change notifications. Activate and Deactivate set the flag and then call back
 * into the owning SubfilterItemsFilterBase, which keeps the set of active values and the filter's
 * own active state in step.
 */
using sybelio.ComponentModel;

namespace Connecter.Model.ItemsFilters
{
    /// <summary>
    /// Defines an entry in a dynamic filter.
    /// </summary>
    internal class DynamicFilterEntry : NotifyingPropertyChangeObject, IDynamicFilterPluginEntry
    {
        /// <summary>
        /// The owning filter; Activate and Deactivate report to it.
        /// </summary>
        private readonly SubfilterItemsFilterBase mFilter;
        private int mItemsCount;
        private bool mIsActive;

        /// <summary>
        /// The unique ID of the entry
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// Number of container items currently counted under this entry. The owning filter adds
        /// signed deltas to it.
        /// </summary>
        public int ItemsCount
        {
            get => mItemsCount;
            set
            {
                if (mItemsCount == value)
                {
                    return;
                }
                // Negative results are clamped to zero, so a surplus decrement leaves the count at
                // 0 rather than below it.
                if (value < 0)
                {
                    mItemsCount = 0;
                }
                else
                {
                    mItemsCount = value;
                }
                OnPropertyChanged(nameof(ItemsCount));
            }
        }

        public bool IsActive
        {
            get => mIsActive;
            // The internal setter lets the owning filter flip many flags at once and raise one
            // event itself, instead of going through Activate, which calls back per entry.
            internal set
            {
                if (mIsActive == value)
                {
                    return;
                }
                mIsActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public bool IsValid => true;

        /// <summary>
        /// The display name of the dynamic entry.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Stored as a double, but the constructor supplies an int.
        /// </summary>
        public double OrderingPriority { get; private set; }

        /// <summary>
        /// The value of the dynamic entry.
        /// </summary>
        public string Value { get; private set; }

        /// <summary>
        /// The icon data of the dynamic filter entry.
        /// </summary>
        public DynamicFilterIconData IconData => null;

        public DynamicFilterEntry(SubfilterItemsFilterBase filter, string id, string displayName, string value, int orderingPriority = 0)
        {
            mFilter = filter;
            ID = id;
            DisplayName = displayName;
            Value = value;
            OrderingPriority = orderingPriority;
        }

        public void Activate()
        {
            // The flag is set before the filter is told, so handlers of the filter's events
            // already see the entry as active.
            IsActive = true;
            mFilter.ActivateEntry(this);
        }

        public bool Deactivate()
        {
            IsActive = false;
            mFilter.DeactivateEntry(this);
            // Always reports success.
            return true;
        }
    }
}
