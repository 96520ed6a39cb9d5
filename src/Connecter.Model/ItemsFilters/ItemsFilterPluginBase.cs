using System;
using Connecter.Model.BusinessObjects;
using sybelio.ComponentModel;

namespace Connecter.Model.ItemsFilters
{
    /// <summary>
    /// Base of the filter plugins of a plugins group. Whether a filter is active is kept by its
    /// group (its list of active filters), so Activate and Deactivate go through the group. A
    /// disabled filter is never active; the state asked for while disabled is kept and applied when
    /// the filter is enabled again.
    /// </summary>
    internal abstract class ItemsFilterPluginBase : NotifyingPropertyChangeObject, IItemsFilterPlugin
    {
        protected readonly ItemsFiltersPluginGroupBase mGroup;
        protected bool mIsEnabled = true;

        private string mDisplayName;
        private double mOrderingPriority;
        private bool mIsInverted;
        private int mItemsCount;

        protected ItemsFilterPluginBase(ItemsFiltersPluginGroupBase group, string id)
        {
            mGroup = group;
            ID = id;
        }

        protected ItemsFilterPluginBase(ItemsFiltersPluginGroupBase group)
        {
            mGroup = group;
            ID = GetType().FullName;
        }

        public abstract FilterPluginType FilterPluginType { get; }

        public string ID { get; private set; }

        public string DisplayName
        {
            get { return mDisplayName; }
            protected set
            {
                if (string.Equals(mDisplayName, value))
                    return;

                mDisplayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }

        public double OrderingPriority
        {
            get { return mOrderingPriority; }
            protected set
            {
                if (mOrderingPriority == value)
                    return;

                mOrderingPriority = value;
                OnPropertyChanged(nameof(OrderingPriority));
            }
        }

        public bool IsInverted
        {
            get { return mIsInverted; }
            set
            {
                if (mIsInverted == value)
                    return;

                mIsInverted = value;
                OnIsInvertedChanged();
                OnPropertyChanged(nameof(IsInverted));
            }
        }

        public bool IsActive
        {
            get { return mGroup.IsFilterActive(ID); }
        }

        /// <summary>
        /// Disabling an active filter deactivates it and remembers that it was active; enabling
        /// it activates it again when that was asked for while it was disabled.
        /// </summary>
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                if (mIsEnabled == value)
                    return;

                if (!value && IsActive)
                {
                    mGroup.DeactivateFilter(ID);
                    mIsEnabled = false;
                    IsActiveStateWhenDisabled = true;
                }
                else
                {
                    mIsEnabled = value;
                }

                OnPropertyChanged(nameof(IsEnabled));

                if (value && IsActiveStateWhenDisabled)
                {
                    IsActiveStateWhenDisabled = false;
                    mGroup.ActivateFilter(ID);
                }
            }
        }

        /// <summary>
        /// The active state asked for while the filter was disabled.
        /// </summary>
        public bool IsActiveStateWhenDisabled { get; set; }

        /// <summary>
        /// Plugins that cannot be kept in saved filter states say false.
        /// </summary>
        public virtual bool IsSavable
        {
            get { return true; }
        }

        public int ItemsCount
        {
            get { return mItemsCount; }
            protected set
            {
                if (mItemsCount == value)
                    return;

                mItemsCount = value < 0 ? 0 : value;
                OnPropertyChanged(nameof(ItemsCount));
            }
        }

        public virtual string IconResourceName
        {
            get { return null; }
        }

        public virtual IconConfiguration IconConfiguration
        {
            get { return new IconConfiguration { IconResourceName = IconResourceName }; }
        }

        public virtual TooltipConfiguration TooltipConfiguration
        {
            get { return new TooltipConfiguration(DisplayName); }
        }

        public IItemsFiltersPluginGroup Group
        {
            get { return mGroup; }
        }

        public event EventHandler ItemsAvailableForFiltering;

        public abstract void Reset();

        public virtual bool Activate()
        {
            return mGroup.ActivateFilter(ID);
        }

        public virtual bool Deactivate()
        {
            return mGroup.DeactivateFilter(ID);
        }

        public abstract void AttachToContainer(IItemsContainer container);

        public abstract void DetachFromContainer();

        /// <summary>
        /// By default an item passes when TargetsItemCore says it is one of the filter's items,
        /// or, for an inverted filter, when it says it is not.
        /// </summary>
        public virtual ItemsFilter CreateFilter()
        {
            return new ItemsFilter(this, IsInverted,
                (item, filter) => filter.IsInverted ? !TargetsItemCore(item) : TargetsItemCore(item),
                (item, filter) => TargetsItem(item, filter.IsInverted));
        }

        /// <summary>
        /// Whether the filter concerns the item; inversion changes which items pass, not which
        /// items the filter concerns.
        /// </summary>
        protected bool TargetsItem(IBaseItem item, bool isInverted)
        {
            return TargetsItemCore(item);
        }

        protected abstract bool TargetsItemCore(IBaseItem item);

        protected virtual void OnIsInvertedChanged()
        {
        }

        protected void OnItemsAvailableForFiltering()
        {
            ItemsAvailableForFiltering?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseIsActiveChanged()
        {
            OnPropertyChanged(nameof(IsActive));
        }

        public override string ToString()
        {
            return DisplayName ?? ID;
        }
    }
}
