/*
 * Declares the contract for a saved dynamic subset: a named view with an ID, a source that
 * describes where its items come from, and its stacking, sorting and filter settings.
 * IDynamicSubsetSource exposes the source's type and can be asked whether it matches the state
 * held by an ICurrentStateService. DynamicSubsetProperties holds property-name keys for the
 * subset.
 */
using Connecter.Model.Items;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// [Important] Values in these enums are stored in UserSettings db
    /// If values in these enums are changed they must be converted on upgrade of the program
    /// </summary>
    public enum DynamicSubsetType
    {
        None = 0,

        Tags = 1,

        Directory = 2,

        /// <summary>
        /// The search members share names with ItemsSupplyMode but not numbers. For example,
        /// SearchInAllFolders is 3 here and 1 there, so a plain cast between the two enums lands on
        /// the wrong member.
        /// </summary>
        SearchInAllFolders = 3,
        SearchInSelectedFolder = 4,
        SearchInAllTags = 5,
        SearchInSelectedTags = 6
    }

    public interface IDynamicSubset : INotifyPropertyChanged, IIndexable
    {
        long ID { get; }

        string Name { get; }
        IDynamicSubsetSource Source { get; }
        StackingSettings StackingSettings { get; }
        ItemSortingState ItemSortingState { get; }
        IEnumerable<ItemsFilterState> ItemsFilterStates { get; }
        AdditionalItemsFiltersSettingsState AdditionalItemsFiltersSettings { get; }
    }

    public interface IDynamicSubsetSource
    {
        DynamicSubsetType Type { get; }
        bool IsMatchingCurrentState(ICurrentStateService currentStateService);
    }

    /// <summary>
    /// Each constant except Index spells the name of an IDynamicSubset property.
    /// </summary>
    public static class DynamicSubsetProperties
    {
        public const string Name = "Name";
        public const string Index = "Index";
        public const string Source = "Source";
        public const string StackingSettings = "StackingSettings";
        public const string ItemSortingState = "ItemSortingState";
        public const string ItemsFilterStates = "ItemsFilterStates";
        public const string AdditionalItemsFiltersSettings = "AdditionalItemsFiltersSettings";
    }
}
