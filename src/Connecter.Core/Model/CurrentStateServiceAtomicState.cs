/*
 * Extension methods over ICurrentStateServiceAtomicState, an object holding the current selection,
 * plus event argument types for changes to it. One group stores and reads the selected-items state
 * in the object's Resources under a fixed key. Another group tests whether a state is empty and
 * compares two states one part at a time, so a listener can tell which part changed. The event
 * argument classes carry the old and new values of a single part, or the old and new whole states
 * along with a reverting flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter.Model
{
    public static class ICurrentStateServiceAtomicStateItemsSelectionExtensions
    {    
        /// <summary>
        /// The "SelectedItems" key must stay identical in this method and in
        /// TryGetSelectedItemsResource below, because each one names it separately.
        /// </summary>
        public static void UpdateSelectedItemsResource(this ICurrentStateServiceAtomicState state,
            ItemsSelectionState itemsSelectionState)
        {
            state.Resources.AddOrUpdate("SelectedItems", itemsSelectionState);
        }

        public static bool TryGetSelectedItemsResource(this ICurrentStateServiceAtomicState state, out ItemsSelectionState itemsSelectionState)
        {
            return state.Resources.TryGetValue("SelectedItems", out itemsSelectionState);
        }
    }

    public static class ICurrentStateServiceAtomicStateExtensions
    {
        /// <summary>
        /// Empty means: no repository or web product selected, no selected tags or item paths, and
        /// all three search strings null or empty. Selected statuses, collections, items mode,
        /// current items and the items search string are not checked, so a state with only those
        /// set still counts as empty.
        /// </summary>
        public static bool IsEmpty(this ICurrentStateServiceAtomicState state)
        {
            return state.SelectedRepository == null &&
                state.SelectedWebProduct == null &&
                state.SelectedTags.IsEmpty() &&
                state.CurrentItemPaths.IsEmpty() &&                
                StringUtil.IsNullOrEmpty(state.RepositoriesSearchString) &&
                StringUtil.IsNullOrEmpty(state.WebProductsSearchString) &&
                StringUtil.IsNullOrEmpty(state.TagsSearchString);
        }

        public static bool TargetsRepository(this ICurrentStateServiceAtomicState state, Model.BusinessObjects.IRepository repository)
        {
            // Compares by reference, so an equal but separate repository object does not match. A
            // null argument always gives false, thanks to the null check.
            return state.SelectedRepository != null && object.ReferenceEquals(state.SelectedRepository, repository);
        }

        public static bool HasWebProductChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            // On interface-typed values != compares references, so a different object with the
            // same content still counts as a change. This also holds for HasRepositoryChanged.
            return state.SelectedWebProduct != other.SelectedWebProduct;
        }

        public static bool HasRepositoryChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            return state.SelectedRepository != other.SelectedRepository;
        }

        public static bool HasTagsChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            // SequenceEqual compares elements in order, so the same tags in a different order
            // count as a change. The same applies to the statuses, collections, item paths and
            // items checks below.
            return !state.SelectedTags.SequenceEqual(other.SelectedTags);
        }

        public static bool HasStatusesChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            return !state.SelectedStatuses.SequenceEqual(other.SelectedStatuses);
        }

        public static bool HasCollectionsChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            return !state.SelectedCollections.SequenceEqual(other.SelectedCollections);
        }

        public static bool HasItemsModeChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            return state.ItemsMode != other.ItemsMode;
        }

        public static bool HasItemPathsChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            return !state.CurrentItemPaths.SequenceEqual(other.CurrentItemPaths);
        }

        public static bool HasItemsChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            return !state.CurrentItems.SequenceEqual(other.CurrentItems);
        }

        /// <summary>
        /// Gives true when search mode is entered or left, or when both states are in search mode
        /// and either the mode or the search string differs. When neither state is in search mode,
        /// the string is ignored. For example, two search states with "a" and "b" give true, while
        /// two non-search states with different strings give false.
        /// </summary>
        public static bool HasItemsSearchModeChanged(this ICurrentStateServiceAtomicState state, ICurrentStateServiceAtomicState other)
        {
            if (state.ItemsMode.IsSearchMode())
            {
                if (!other.ItemsMode.IsSearchMode())
                {
                    return true;
                }

                // string.Equals is ordinal and case-sensitive, and treats null and the empty
                // string as different.
                return state.ItemsMode != other.ItemsMode || !string.Equals(state.ItemsSearchString, other.ItemsSearchString);
            }
            else
            {
                if (other.ItemsMode.IsSearchMode())
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Each event argument class from here on passes an old and a new value to
    /// sybelio.OldNewValueEventArgs and adds nothing of its own.
    /// </summary>
    public class SelectedWebProductChangedEventArgs : sybelio.OldNewValueEventArgs<Connecter.Model.BusinessObjects.WebProducts.IWebProduct>
    {
        public SelectedWebProductChangedEventArgs(Connecter.Model.BusinessObjects.WebProducts.IWebProduct oldValue,
            Connecter.Model.BusinessObjects.WebProducts.IWebProduct newValue)
            : base(oldValue, newValue)
        {

        }
    }

    public class SelectedRepositoryChangedEventArgs : sybelio.OldNewValueEventArgs<Connecter.Model.BusinessObjects.IRepository>
    {
        public SelectedRepositoryChangedEventArgs(Connecter.Model.BusinessObjects.IRepository oldValue,
            Connecter.Model.BusinessObjects.IRepository newValue)
            : base(oldValue, newValue)
        {

        }
    }

    public class SelectedTagsChangedEventArgs : sybelio.OldNewValueEventArgs<IEnumerable<Connecter.Model.BusinessObjects.ITag>>
    {
        public SelectedTagsChangedEventArgs(IEnumerable<Connecter.Model.BusinessObjects.ITag> oldValue,
            IEnumerable<Connecter.Model.BusinessObjects.ITag> newValue)
            : base(oldValue, newValue)
        {

        }
    }

    public class CurrentKeywordsChangedEventArgs : sybelio.OldNewValueEventArgs<IEnumerable<Connecter.Model.BusinessObjects.ITag>>
    {
        public CurrentKeywordsChangedEventArgs(IEnumerable<Connecter.Model.BusinessObjects.ITag> oldValue,
            IEnumerable<Connecter.Model.BusinessObjects.ITag> newValue)
            : base(oldValue, newValue)
        {

        }
    }

    public class StateServiceModeChangedEventArgs : sybelio.OldNewValueEventArgs<SupplyMode>
    {
        public StateServiceModeChangedEventArgs(SupplyMode oldMode, SupplyMode newMode)
            : base(oldMode, newMode)
        {

        }
    }

    public class StateServiceItemsModeChangedEventArgs : sybelio.OldNewValueEventArgs<ItemsSupplyMode>
    {
        public StateServiceItemsModeChangedEventArgs(ItemsSupplyMode oldMode, ItemsSupplyMode newMode)
            : base(oldMode, newMode)
        {

        }
    }

    public class SelectedWebCategoryChangedEventArgs : sybelio.OldNewValueEventArgs<long>
    {
        public SelectedWebCategoryChangedEventArgs(long oldValue, long newValue)
            : base(oldValue, newValue)
        {

        }
    }

    public class StringChangedEventArgs : sybelio.OldNewValueEventArgs<string>
    {
        public StringChangedEventArgs(string oldValue, string newValue)
            : base(oldValue, newValue)
        {

        }
    }

    /// <summary>
    /// Carries only the state being left and the reverting flag, with no new state. Unlike
    /// AtomicStateChangedEventArgs below, it does not derive from EventArgs.
    /// </summary>
    public class AtomicStateChangeStartedEventArgs
    {
        public AtomicStateChangeStartedEventArgs(bool isRevertingState, ICurrentStateServiceAtomicState oldAtomicState)
        {
            this.IsReveringState = isRevertingState;
            this.OldAtomicState = oldAtomicState;
        }

        public bool IsReveringState { get; private set; }
        public ICurrentStateServiceAtomicState OldAtomicState { get; private set; }
    }


    /// <summary>
    /// Holds both states, so handlers can call the Has...Changed extensions above, for example
    /// args.NewAtomicState.HasTagsChanged(args.OldAtomicState).
    /// </summary>
    public class AtomicStateChangedEventArgs : EventArgs
    {
        public AtomicStateChangedEventArgs(bool isRevertingState, ICurrentStateServiceAtomicState oldAtomicState,
            ICurrentStateServiceAtomicState newAtomicState)
        {
            this.IsReveringState = isRevertingState;
            this.OldAtomicState = oldAtomicState;
            this.NewAtomicState = newAtomicState;
        }

        public bool IsReveringState { get; private set; }
        public ICurrentStateServiceAtomicState OldAtomicState { get; private set; }
        public ICurrentStateServiceAtomicState NewAtomicState { get; private set; }
    }
}
