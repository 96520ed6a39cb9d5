/*
 * Holds the gallery's current selection of items and stacks as immutable lists, each mirrored by a
 * hash set for membership checks, plus a combined element list that keeps both kinds in selection
 * order. Each change assigns new lists to the fields, so a snapshot taken earlier keeps the state
 * it captured. Mutating methods raise ItemsSelectionChanging with the old state and
 * ItemsSelectionChanged with the new one. Batch methods raise both once past their empty-input
 * check even when nothing changes, but increment CurrentVersion only when a count changed.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.Gallery
{
	[Export(typeof(IItemsSelection))]
	[Export(typeof(ItemsSelection))]
	internal class ItemsSelection : IItemsSelection
	{
		#region Fields

		/// <summary>
		/// Each list and its hash set must hold the same members, and every mutator updates both;
		/// the hash sets guard insertions, so the lists hold no duplicates.
		/// </summary>
		private ImmutableList<ItemsStack> mSelectedStacks;
		private ImmutableList<ItemSupplyResult> mSelectedItems;
		private ImmutableList<IItemsSupplyElement> mSelectedElements;

		private readonly HashSet<ItemsStack> mSelectedStacksHashSet;
		private readonly HashSet<ItemSupplyResult> mSelectedItemsHashSet;
		#endregion

		#region Properties

		public int SelectedItemsCount => mSelectedItems.Count;
		public int SelectedStacksCount => mSelectedStacks.Count;
		public int AllSelectedObjectsCount => SelectedItemsCount + SelectedStacksCount;
		public bool HasSelectedItems => mSelectedItems.Count > 0;
		public bool HasSelectedStacks => mSelectedStacks.Count > 0;
		/// <summary>
		/// Incremented on each change that alters the selection; Reset returns it to zero.
		/// </summary>
		public long CurrentVersion { get; private set; }
		/// <summary>
		/// The last entry of the combined list, which for the Add methods is the latest addition;
		/// null when nothing is selected.
		/// </summary>
		public IItemsSupplyElement LastSelectedElement => mSelectedElements.LastOrDefault();

		public IReadOnlyList<ItemsStack> SelectedStacks => mSelectedStacks;
		public IReadOnlyList<ItemSupplyResult> SelectedItems => mSelectedItems;
		public IReadOnlyList<IItemsSupplyElement> SelectedElements => mSelectedElements;
		#endregion

		#region Constructors

		public ItemsSelection()
		{
			mSelectedItems = ImmutableList.Create<ItemSupplyResult>();
			mSelectedStacks = ImmutableList.Create<ItemsStack>();
			mSelectedElements = ImmutableList.Create<IItemsSupplyElement>();
			mSelectedStacksHashSet = new HashSet<ItemsStack>();
			mSelectedItemsHashSet = new HashSet<ItemSupplyResult>();
		}
		#endregion

		#region Methods

		public bool IsItemSelected(IBaseItem item)
		{
			// Scans the list and compares each result's wrapped object by reference, because the
			// hash set is keyed by ItemSupplyResult rather than by the item, so the cost grows
			// with the selection size.
			return mSelectedItems.Any(r => ReferenceEquals(r.Result, item));
		}

		public bool IsStackSelected(ItemsStack stack)
		{
			return mSelectedStacks.Contains(stack);
		}

		/// <summary>
		/// The immutable lists are passed as they are; later changes assign new lists to the
		/// fields, so the snapshot does not follow them.
		/// </summary>
		public ItemsSelectionSnapshot GetSnapshot()
		{
			return new ItemsSelectionSnapshot(mSelectedElements, mSelectedItems, mSelectedStacks);
		}

		internal void ChangeSelectionToSignleStack(ItemsStack stack)
		{
			// When the selection is already exactly this stack with no items, nothing happens: no
			// events fire and the version stays.
			if (mSelectedItems.Count == 0 && mSelectedStacks.Count == 1 && mSelectedStacksHashSet.Contains(stack))
				return;

			RaiseSelectedItemsChanging();

			mSelectedItems = ImmutableList<ItemSupplyResult>.Empty;
			mSelectedItemsHashSet.Clear();

			mSelectedStacks = ImmutableList.Create(stack);
			mSelectedStacksHashSet.Clear();
			mSelectedStacksHashSet.Add(stack);

			// The combined list restarts with only this stack, dropping any earlier order.
			mSelectedElements = ImmutableList.Create<IItemsSupplyElement>(stack);

			++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void ChangeSelectionToSignleItem(ItemSupplyResult item)
		{
			if (mSelectedStacks.Count == 0 && mSelectedItems.Count == 1 && mSelectedItemsHashSet.Contains(item))
				return;

			RaiseSelectedItemsChanging();

			mSelectedItems = ImmutableList.Create(item);
			mSelectedItemsHashSet.Clear();
			mSelectedItemsHashSet.Add(item);

			mSelectedStacks = ImmutableList<ItemsStack>.Empty;
			mSelectedStacksHashSet.Clear();

			mSelectedElements = ImmutableList.Create<IItemsSupplyElement>(item);

			++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void ChangeSelectionTo(ItemsSelectionSnapshot snapshot)
		{
			// Returns only when both the current selection and the snapshot are empty; otherwise
			// the whole selection is replaced and the version increments even if the snapshot
			// matches the current state.
			if (snapshot.SelectedItems.IsEmpty() && mSelectedItems.IsEmpty() && snapshot.SelectedStacks.IsEmpty() && mSelectedStacks.IsEmpty())
				return;

			RaiseSelectedItemsChanging();

			mSelectedItems = snapshot.SelectedItems.ToImmutableList();
			mSelectedItemsHashSet.Clear();
			mSelectedItemsHashSet.AddRange(snapshot.SelectedItems);

			mSelectedStacks = snapshot.SelectedStacks.ToImmutableList();
			mSelectedStacksHashSet.Clear();
			mSelectedStacksHashSet.AddRange(snapshot.SelectedStacks);

			// Elements are taken from the snapshot as given, not rebuilt from the item and stack
			// lists, so their order is the snapshot's.
			mSelectedElements = snapshot.SelectedElements.ToImmutableList();
			++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void AddToSelection(ItemsSelectionSnapshot snapshot)
		{
			if (snapshot.SelectedItems.IsEmpty() && snapshot.SelectedStacks.IsEmpty())
				return;

			RaiseSelectedItemsChanging();

			// Keeps the prior immutable lists, whose counts stay fixed while the fields are
			// reassigned; the comparison at the end relies on this.
			var oldItemsCount = mSelectedItems;
			var oldStacksCount = mSelectedStacks;

			// Example: with A selected and a snapshot holding A and B, only B is appended to the
			// items and to the element list, the count goes from 1 to 2, and the version
			// increments.
			foreach (var item in snapshot.SelectedItems)
			{
				if (!mSelectedItemsHashSet.Contains(item))
				{
					mSelectedItems = mSelectedItems.Add(item);
					mSelectedItemsHashSet.Add(item);
					mSelectedElements = mSelectedElements.Add(item);
				}
			}

			// Stacks are appended after the snapshot's items, so in the element list the new items
			// come before the new stacks.
			foreach (var stack in snapshot.SelectedStacks)
			{
				if (!mSelectedStacksHashSet.Contains(stack))
				{
					mSelectedStacks = mSelectedStacks.Add(stack);
					mSelectedStacksHashSet.Add(stack);
					mSelectedElements = mSelectedElements.Add(stack);
				}
			}

			if (oldItemsCount.Count != mSelectedItems.Count || oldStacksCount.Count != mSelectedStacks.Count)
				++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void RemoveFromSelection(ItemsSelectionSnapshot snapshot)
		{
			if (snapshot.SelectedItems.IsEmpty() && snapshot.SelectedStacks.IsEmpty())
				return;

			RaiseSelectedItemsChanging();

			var oldItemsCount = mSelectedItems;
			var oldStacksCount = mSelectedStacks;

			foreach (var item in snapshot.SelectedItems)
			{
				if (mSelectedItemsHashSet.Remove(item))
					mSelectedItems = mSelectedItems.Remove(item);
			}

			foreach (var stack in snapshot.SelectedStacks)
			{
				if (mSelectedStacksHashSet.Remove(stack))
					mSelectedStacks = mSelectedStacks.Remove(stack);
			}

			// The element list is pruned by the snapshot's own element list, not by what the loops
			// above actually removed.
			mSelectedElements = mSelectedElements.RemoveRange(snapshot.SelectedElements);
			
			if (oldItemsCount.Count != mSelectedItems.Count || oldStacksCount.Count != mSelectedStacks.Count)
				++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void AddItemToSelection(ItemSupplyResult item)
		{
			if (mSelectedItemsHashSet.Contains(item))
				return;

			RaiseSelectedItemsChanging();

			mSelectedItems = mSelectedItems.Add(item);
			mSelectedItemsHashSet.Add(item);
			mSelectedElements = mSelectedElements.Add(item);

			++CurrentVersion;
			RaiseSelectedItemsChanged();
		}

		internal void AddItemsToSelection(IEnumerable<ItemSupplyResult> items)
		{
			// Both Any() and the loop enumerate items, so a lazily built sequence is evaluated
			// twice.
			if (!items.Any())
				return;

			RaiseSelectedItemsChanging();

			var oldCount = mSelectedItems;

			foreach (var item in items)
			{
				if (mSelectedItemsHashSet.Add(item))
				{
					mSelectedItems = mSelectedItems.Add(item);
					mSelectedElements = mSelectedElements.Add(item);
				}

			}

			if (oldCount.Count != mSelectedItems.Count)
				++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void RemoveItemFromSelection(ItemSupplyResult item)
		{
			if (!mSelectedItemsHashSet.Contains(item))
				return;

			RaiseSelectedItemsChanging();

			mSelectedItems = mSelectedItems.Remove(item);
			mSelectedItemsHashSet.Remove(item);
			mSelectedElements = mSelectedElements.Remove(item);

			++CurrentVersion;
			RaiseSelectedItemsChanged();
		}

		internal void RemoveItemsFromSelection(IEnumerable<ItemSupplyResult> items)
		{
			if (!items.Any())
				return;

			RaiseSelectedItemsChanging();

			var oldCount = mSelectedItems;

			foreach (var item in items)
			{
				if (mSelectedItemsHashSet.Remove(item))
				{
					mSelectedItems = mSelectedItems.Remove(item);
				}
			}
			// The element list is pruned with the whole input, which enumerates items once more.
			mSelectedElements = mSelectedElements.RemoveRange(items);

			if (oldCount.Count != mSelectedItems.Count)
				++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void AddStackToSelection(ItemsStack stack)
		{
			if (mSelectedStacksHashSet.Contains(stack))
				return;

			RaiseSelectedItemsChanging();

			mSelectedStacks = mSelectedStacks.Add(stack);
			mSelectedStacksHashSet.Add(stack);
			mSelectedElements = mSelectedElements.Add(stack);

			++CurrentVersion;
			RaiseSelectedItemsChanged();
		}

		internal void AddStacksToSelection(IEnumerable<ItemsStack> stacks)
		{
			// There is no empty-input check here, so an empty sequence still raises both events
			// and leaves the version unchanged.
			RaiseSelectedItemsChanging();

			var oldCount = mSelectedStacks;

			foreach (var stack in stacks)
			{
				if (mSelectedStacksHashSet.Add(stack))
				{
					mSelectedStacks = mSelectedStacks.Add(stack);
					mSelectedElements = mSelectedElements.Add(stack);
				}
			}

			if (oldCount.Count != mSelectedStacks.Count)
				++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void RemoveStackFromSelection(ItemsStack stack)
		{
			if (!mSelectedStacksHashSet.Contains(stack))
				return;

			RaiseSelectedItemsChanging();

			mSelectedStacks = mSelectedStacks.Remove(stack);
			mSelectedStacksHashSet.Remove(stack);
			mSelectedElements = mSelectedElements.Remove(stack);
			++CurrentVersion;
			RaiseSelectedItemsChanged();
		}

		internal void RemoveStacksFromSelection(IEnumerable<ItemsStack> stacks)
		{
			if (!stacks.Any())
				return;

			RaiseSelectedItemsChanging();

			var oldCount = mSelectedStacks;

			foreach (var stack in stacks)
			{
				if (mSelectedStacksHashSet.Remove(stack))
				{
					mSelectedStacks = mSelectedStacks.Remove(stack);
				}
			}
			mSelectedElements = mSelectedElements.RemoveRange(stacks);


			if (oldCount.Count != mSelectedStacks.Count)
				++CurrentVersion;

			RaiseSelectedItemsChanged();
		}

		internal void Clear()
		{
			// Only the item and stack lists are checked; an empty selection returns without
			// raising events.
			if (mSelectedItems.Count == 0 && mSelectedStacks.Count == 0)
				return;

			RaiseSelectedItemsChanging();

			mSelectedItems = mSelectedItems.Clear();
			mSelectedStacks = mSelectedStacks.Clear();
			mSelectedElements = mSelectedElements.Clear();

			mSelectedItemsHashSet.Clear();
			mSelectedStacksHashSet.Clear();

			++CurrentVersion;
			RaiseSelectedItemsChanged();
		}

		internal void Reset()
		{
			Clear();
			// Clear raises ItemsSelectionChanged with the incremented version before this line
			// sets it to zero. On an already empty selection, only the reset to zero happens, with
			// no events.
			CurrentVersion = 0;
		}

		private void RaiseSelectedItemsChanging()
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			var handler = ItemsSelectionChanging;
			if(handler != null)
				handler(this, new ItemsSelectionChangingEventArgs(GetSnapshot()));
		}

		private void RaiseSelectedItemsChanged()
		{
			var handler = ItemsSelectionChanged;
			if(handler != null)
				handler(this, new ItemsSelectionChangedEventArgs(GetSnapshot()));
		}
		#endregion

		#region IItemsSelection impl
		public event ItemsSelectionChangingEventHandler ItemsSelectionChanging;

		public event ItemsSelectionChangedEventHandler ItemsSelectionChanged;
		#endregion
	}

}
