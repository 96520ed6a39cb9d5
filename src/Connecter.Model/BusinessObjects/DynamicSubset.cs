using System.Collections.Generic;
using System.Linq;
using Connecter.Model.Items;
using sybelio.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// A saved view with source, stacking, sorting and filters. GetDynamicSubsetData gives what is
    /// stored in the workspace; Update puts stored data back in place.
    /// </summary>
    public sealed class DynamicSubset : NotifyingPropertyChangeObject, IDynamicSubset
    {
        private string mName;
        private int mIndex;
        private IDynamicSubsetSource mSource;
        private StackingSettings mStackingSettings;
        private ItemSortingState mItemSortingState;
        private ItemsFilterState[] mItemsFilterStates;
        private AdditionalItemsFiltersSettingsState mAdditionalItemsFiltersSettings;

        public long ID { get; private set; }

        public string Name
        {
            get { return mName; }
            private set { SetValue(ref mName, value, DynamicSubsetProperties.Name); }
        }

        public int Index
        {
            get { return mIndex; }
            private set { SetValue(ref mIndex, value, DynamicSubsetProperties.Index); }
        }

        public IDynamicSubsetSource Source
        {
            get { return mSource; }
            private set { SetValue(ref mSource, value, DynamicSubsetProperties.Source); }
        }

        public StackingSettings StackingSettings
        {
            get { return mStackingSettings; }
            private set { SetValue(ref mStackingSettings, value, DynamicSubsetProperties.StackingSettings); }
        }

        public ItemSortingState ItemSortingState
        {
            get { return mItemSortingState; }
            private set { SetValue(ref mItemSortingState, value, DynamicSubsetProperties.ItemSortingState); }
        }

        public IEnumerable<ItemsFilterState> ItemsFilterStates
        {
            get { return mItemsFilterStates; }
        }

        public AdditionalItemsFiltersSettingsState AdditionalItemsFiltersSettings
        {
            get { return mAdditionalItemsFiltersSettings; }
            private set { SetValue(ref mAdditionalItemsFiltersSettings, value, DynamicSubsetProperties.AdditionalItemsFiltersSettings); }
        }

        public DynamicSubset(long id, string name, int index, IDynamicSubsetSource source, StackingSettings stackingSettings, ItemSortingState itemSortingState, IEnumerable<ItemsFilterState> itemsFilterStates, AdditionalItemsFiltersSettingsState additionalItemsFiltersSettings)
        {
            ID = id;
            mName = name;
            mIndex = index;
            mSource = source;
            mStackingSettings = stackingSettings;
            mItemSortingState = itemSortingState;
            mItemsFilterStates = itemsFilterStates == null ? new ItemsFilterState[0] : itemsFilterStates.ToArray();
            mAdditionalItemsFiltersSettings = additionalItemsFiltersSettings;
        }

        public void Rename(string newName)
        {
            Name = newName;
        }

        public void ChangeIndex(int newIndex)
        {
            Index = newIndex;
        }

        /// <summary>
        /// Takes every value of the data; the ID stays.
        /// </summary>
        public void Update(DynamicSubsetData data)
        {
            Name = data.Name;
            Index = data.Index;
            Source = data.Source;
            StackingSettings = data.StackingSettings;
            ItemSortingState = data.ItemSortingState;

            OnPropertyChanging(DynamicSubsetProperties.ItemsFilterStates);
            mItemsFilterStates = data.ItemsFilterStates == null ? new ItemsFilterState[0] : data.ItemsFilterStates.ToArray();
            OnPropertyChanged(DynamicSubsetProperties.ItemsFilterStates);

            AdditionalItemsFiltersSettings = data.AdditionalItemsFiltersSettings;
        }

        public DynamicSubsetData GetDynamicSubsetData()
        {
            return new DynamicSubsetData(Name, Index, Source, StackingSettings, ItemSortingState, mItemsFilterStates.ToArray(), AdditionalItemsFiltersSettings);
        }

        private void SetValue<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;

            OnPropertyChanging(propertyName);
            field = value;
            OnPropertyChanged(propertyName);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
