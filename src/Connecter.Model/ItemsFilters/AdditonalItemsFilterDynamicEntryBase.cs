/*
 * Base for dynamic filter entries that expose notifying properties. Each setter returns early when
 * the value is unchanged; otherwise it stores the value and raises PropertyChanged with the
 * property's name. Subclasses supply activation.
 */
namespace Connecter.Model.ItemsFilters
{
    using System.ComponentModel;
    using System;


    internal abstract class AdditonalItemsFilterDynamicEntryBase : sybelio.ComponentModel.NotifyingPropertyChangeObject, IDynamicFilterPluginEntry
    {
        protected bool mIsActive;
        protected bool mIsValid;
        protected string mDisplayName;
        protected double mOrderingPriority;
        protected int mItemsCount;
        protected DynamicFilterIconData mIconData;

        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                if (mIsActive == value)
                    return;

                mIsActive = value;
                base.OnPropertyChanged("IsActive");
            }
        }

        public bool IsValid
        {
            get { return mIsValid; }
            set
            {
                if (mIsValid == value)
                    return;

                mIsValid = value;
                base.OnPropertyChanged("IsValid");
            }
        }

        public string DisplayName
        {
            get { return mDisplayName; }
            set
            {
                // string.Equals compares ordinally, so names that differ only in case still count
                // as a change.
                if (string.Equals(mDisplayName, value))
                    return;

                mDisplayName = value;
                base.OnPropertyChanged("DisplayName");
            }
        }

        public double OrderingPriority
        {
            get { return mOrderingPriority; }
            set
            {
                if (mOrderingPriority == value)
                    return;

                mOrderingPriority = value;
                base.OnPropertyChanged("OrderingPriority");
            }
        }

        public int ItemsCount
        {
            get { return mItemsCount; }
            set
            {
                if (mItemsCount == value)
                    return;

                // Negative values are stored as 0; for example, setting -3 stores 0.
                if (value < 0)
                    mItemsCount = 0;
                else
                    mItemsCount = value;

                base.OnPropertyChanged("ItemsCount");
            }
        }

        public DynamicFilterIconData IconData
        {
            get { return mIconData; }
            set
            {
                if ((mIconData == value))
                    return;

                mIconData = value;
                base.OnPropertyChanged("IconData");
            }
        }

        /// <summary>
        /// Sets the fields directly, so construction raises no change notifications.
        /// </summary>
        public AdditonalItemsFilterDynamicEntryBase(bool isValid, bool isActive)
        {
            mIsValid = isValid;
            mIsActive = isActive;
        }

        public abstract void Activate();
        /// <summary>
        /// In ByCollectionsFilterEntry, returns true only when the entry was active and has now
        /// been deactivated.
        /// </summary>
        public abstract bool Deactivate();
    }
}
