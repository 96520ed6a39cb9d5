/*
 * Groups the filtered items that come from the previous pipeline stage into stacks and keeps two
 * lists: loose items and stacks. Each item change or settings change is run as a cancellable
 * operation on a Task.Run worker. The work builds new lists from the current ones, checks the
 * token, then writes both fields and raises Changed with the items and stacks to add and remove.
 * Which path runs depends on the current EnableStacking flag and on whether the items mode is
 * ReferencesView. A FileName change on an item is only queued on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using sybelio;

using Connecter.Components.FilenameAnalizer;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.ViewModels
{
	internal class ItemsViewPipelineItemsStackingStage : ItemsViewPipelineStageBase
	{
		/// <summary>
		/// Subscribes to the previous stage at once, so changes from it can arrive as soon as the
		/// constructor returns. In ReferencesView mode the settings are fixed to Disabled and
		/// settings changes are never subscribed to; otherwise the current settings are copied and
		/// later changes are followed.
		/// </summary>
		public ItemsViewPipelineItemsStackingStage(
			IDispatcherService dispatcher,
			IFilenameAnalizer filenameAnalizer,
			ICurrentStateService currentStateService,
			IItemsViewPipelineFilteringStage previousStage)
		{
			mDispatcher = dispatcher;
			mFilenameAnalizer = filenameAnalizer;
			mCurrentStateService = currentStateService;
			mPreviousStage = previousStage;

			mPreviousStage.ItemsChanged += OnPreviousStageChangedEventHandler;
			mPreviousStage.ItemChanged += OnItemsContainerItemsChandedEventHandler;

			if (mCurrentStateService.ItemsMode == ItemsSupplyMode.ReferencesView)
			{
				mStackingSettings = StackingSettings.Disabled;
			}
			else
			{
				mStackingSettings = mCurrentStateService.StackingSettings;

				mCurrentStateService.StackingSettingsChanged += OnStackingSettingsChangedEventHandler;
			}
		}

		/// <summary>
		/// Raised on the thread that runs the operation, which for item and settings changes is a
		/// Task.Run worker and not the dispatcher thread.
		/// </summary>
		public event SingleValueArgsEventHandler<StackingStateChange> Changed;

		private readonly IDispatcherService mDispatcher;
		private readonly IFilenameAnalizer mFilenameAnalizer;
		private readonly ICurrentStateService mCurrentStateService;
		private readonly IItemsViewPipelineFilteringStage mPreviousStage;
		/// <summary>
		/// Stacks built so far; items held by these stacks are normally not also in mItems.
		/// </summary>
		private ImmutableArray<ItemsStack> mStacks = ImmutableArray<ItemsStack>.Empty;
		/// <summary>
		/// Items shown on their own, outside any stack.
		/// </summary>
		private ImmutableArray<ItemSupplyResult> mItems = ImmutableArray<ItemSupplyResult>.Empty;
		private StackingSettings mStackingSettings;

		private void ProcessPreviousStateChange(ItemsViewPipelineFilteringStageItemsChange previousStageChange)
		{
			// Additions are handled before removals, so removals see the lists the additions
			// produced.
			ExecuteOperationAsync(async cancellation =>
			{
				await Task.Run(() =>
				{
					ProcessAddedItems(previousStageChange, cancellation);
					ProcessRemovedItems(previousStageChange, cancellation);
				}, cancellation).ConfigureAwait(false);
			});
		}

		private void ProcessAddedItems(ItemsViewPipelineFilteringStageItemsChange previousStageChange, CancellationToken cancellation)
		{
			if (!previousStageChange.AddedItems.Any())
			{
				return;
			}

			if (mStackingSettings.EnableStacking)
			{
				AddItems_StackingEnabled(previousStageChange, cancellation);
			}
			else
			{
				AddItems_StackingDisabled(previousStageChange, cancellation);
			}
		}

		private void AddItems_StackingEnabled(ItemsViewPipelineFilteringStageItemsChange previousStageChange, CancellationToken cancellation)
		{
			ImmutableArray<ItemSupplyResult> oldItems = mItems;
			// Existing loose items are stacked again together with the new ones, so an old loose
			// item can join a stack with a newly added item.
			ImmutableArray<ItemSupplyResult> itemsToProcess = mItems.AddRange(previousStageChange.AddedItems);
			// The current stacks are passed in as available stacks, so incoming items may be
			// placed into them instead of forming new ones.
			ViewModels.Gallery.StackItemsResult stackResult = StackItems(mStacks, itemsToProcess, cancellation);

			// Fields are written only after this check, so a cancelled run leaves both lists as
			// they were.
			cancellation.ThrowIfCancellationRequested();

			ImmutableArray<ItemSupplyResult> newItems = stackResult.NonStackedItems.ToImmutableArray();
			ImmutableArray<ItemsStack> newStacks = mStacks.AddRange(stackResult.NewStacks);

			mItems = newItems;
			mStacks = newStacks;

			// The item deltas come from set differences. For example, with loose {a,b}, added {c},
			// and b and c forming a new stack, the result is loose {a}: nothing to add, b to
			// remove, and the new stack to add.
			RaiseChangedEvent(new StackingStateChange(
				itemsToAdd: newItems.Except(oldItems).ToArray(),
				itemsToRemove: oldItems.Except(newItems).ToArray(),
				stacksToAdd: stackResult.NewStacks,
				stacksToRemove: Enumerable.Empty<ItemsStack>()));
		}

		private void AddItems_StackingDisabled(ItemsViewPipelineFilteringStageItemsChange previousStageChange, CancellationToken cancellation)
		{
			// Even with stacking disabled, ReferencesView still groups items by reference through
			// the external-references action.
			if (mCurrentStateService.ItemsMode == ItemsSupplyMode.ReferencesView)
			{
				ImmutableArray<ItemSupplyResult> oldItems = mItems;
				ImmutableArray<ItemSupplyResult> itemsToProcess = mItems.AddRange(previousStageChange.AddedItems);
				ViewModels.Gallery.StackItemsResult stackResult = StackItemsForReferencesView(mStacks, itemsToProcess, cancellation);

				cancellation.ThrowIfCancellationRequested();

				ImmutableArray<ItemSupplyResult> newItems = stackResult.NonStackedItems.ToImmutableArray();
				ImmutableArray<ItemsStack> newStacks = mStacks.AddRange(stackResult.NewStacks);

				mItems = newItems;
				mStacks = newStacks;

				RaiseChangedEvent(new StackingStateChange(
					itemsToAdd: newItems.Except(oldItems).ToArray(),
					itemsToRemove: oldItems.Except(newItems).ToArray(),
					stacksToAdd: stackResult.NewStacks,
					stacksToRemove: Enumerable.Empty<ItemsStack>()));
			}
			else
			{
				// Outside ReferencesView, the loose list is simply the previous stage's snapshot,
				// and the added items are forwarded unchanged.
				mItems = previousStageChange.ItemsSnapshot;

				cancellation.ThrowIfCancellationRequested();

				RaiseChangedEvent(new StackingStateChange(
					itemsToAdd: previousStageChange.AddedItems,
					itemsToRemove: Enumerable.Empty<ItemSupplyResult>(),
					stacksToAdd: Enumerable.Empty<ItemsStack>(),
					stacksToRemove: Enumerable.Empty<ItemsStack>()));
			}
		}

		private void ProcessRemovedItems(ItemsViewPipelineFilteringStageItemsChange previousStageChange, CancellationToken cancellation)
		{
			if (!previousStageChange.RemovedItems.Any())
			{
				return;
			}

			if (mStackingSettings.EnableStacking)
			{
				RemoveItems_StackingEnabled(previousStageChange, cancellation);
			}
			else
			{
				RemoveItems_StackingDisabled(previousStageChange, cancellation);
			}
		}

		private void RemoveItems_StackingEnabled(ItemsViewPipelineFilteringStageItemsChange previousStageChange, CancellationToken cancellation)
		{
			ImmutableArray<ItemsStack> stacks = mStacks;
			ImmutableArray<ItemSupplyResult> items = mItems;
			// The result is computed against the current mItems and mStacks, before either field
			// changes.
			RemoveItemsResult removeResult = ProcessRemovedItems(previousStageChange.RemovedItems, cancellation);

			if (removeResult.StacksToRemove.Any())
				stacks = stacks.RemoveRange(removeResult.StacksToRemove);

			if (removeResult.ItemsToRemove.Any())
				items = items.RemoveRange(removeResult.ItemsToRemove);

			if (removeResult.ItemsFromDisasembledStacksToAdd.Any())
				items = items.AddRange(removeResult.ItemsFromDisasembledStacksToAdd);

			cancellation.ThrowIfCancellationRequested();

			// Removed items that are not loose are taken out of every current stack object. Unlike
			// the fields, these stack objects are changed in place after the cancellation check.
			foreach (ItemSupplyResult removedItem in previousStageChange.RemovedItems)
			{
				if (mItems.Contains(removedItem))
					continue;

				foreach (ItemsStack s in mStacks)
					s.RemoveItem(removedItem);
			}

			mItems = items;
			mStacks = stacks;

			RaiseChangedEvent(new StackingStateChange(
				itemsToAdd: removeResult.ItemsFromDisasembledStacksToAdd,
				itemsToRemove: removeResult.ItemsToRemove,
				stacksToAdd: Enumerable.Empty<ItemsStack>(),
				stacksToRemove: removeResult.StacksToRemove));
		}

		private void RemoveItems_StackingDisabled(ItemsViewPipelineFilteringStageItemsChange previousStageChange, CancellationToken cancellation)
		{
			// In AllItems mode reference stacks exist even with stacking disabled, so removal
			// has to go through the stacks as well.
			if (mCurrentStateService.ItemsMode == ItemsSupplyMode.ReferencesView)
			{
				RemoveItems_StackingEnabled(previousStageChange, cancellation);
				return;
			}

			// The snapshot already excludes the removed items, so it replaces the loose list
			// directly.
			mItems = previousStageChange.ItemsSnapshot;

			cancellation.ThrowIfCancellationRequested();

			RaiseChangedEvent(new StackingStateChange(
				itemsToAdd: Enumerable.Empty<ItemSupplyResult>(),
				itemsToRemove: previousStageChange.RemovedItems,
				stacksToAdd: Enumerable.Empty<ItemsStack>(),
				stacksToRemove: Enumerable.Empty<ItemsStack>()));
		}

		/// <summary>
		/// Splits the removed items into loose ones and stacked ones. A stack that has fewer than
		/// two items left is marked for removal. The result does not change any stack.
		/// </summary>
		private RemoveItemsResult ProcessRemovedItems(IEnumerable<ItemSupplyResult> itemResults, CancellationToken cancellation)
		{
			List<ItemsStack> stacksToRemove = new List<ItemsStack>();
			List<ItemSupplyResult> itemsToRemove = new List<ItemSupplyResult>();
			Dictionary<ItemsStack, HashSet<ItemSupplyResult>> removedFromStacks = new Dictionary<ItemsStack, HashSet<ItemSupplyResult>>();

			foreach (ItemSupplyResult itemResult in itemResults)
			{
				cancellation.ThrowIfCancellationRequested();

				// Loose items only need to leave the loose list.
				if (mItems.Contains(itemResult))
				{
					itemsToRemove.Add(itemResult);
				}
				else
				{
					// An item may be held by more than one stack, so every stack that holds it is
					// handled.
					IEnumerable<ItemsStack> containingStacks = mStacks.Where(s => s.Items.Contains(itemResult));

					foreach (ItemsStack s in containingStacks)
					{
						// The removal is only recorded here; the stack itself is changed by the
						// caller after cancellation is checked.
						HashSet<ItemSupplyResult> removed;
						// Items removed from a stack are gathered across the whole call, so the
						// remaining count includes earlier removals from the same stack.
						if (!removedFromStacks.TryGetValue(s, out removed))
						{
							removed = new HashSet<ItemSupplyResult>();
							removedFromStacks.Add(s, removed);
						}

						removed.Add(itemResult);

						// With stack {x,y,z}, removing x leaves two items and the stack stays.
						// Removing y as well leaves only z, so the stack is marked for removal.
						if (s.Items.Count(i => !removed.Contains(i)) < 2)
						{
							stacksToRemove.Add(s);
						}
					}
				}
			}

			// A marked stack has at most one item left. That item, such as z above, goes back to
			// the loose list. A stack whose items were all removed contributes nothing.
			ItemSupplyResult[] itemsFromKilledStacksToAdd = stacksToRemove.Where(s => s.Items.Any(i => !removedFromStacks[s].Contains(i))).Select(s => s.Items.First(i => !removedFromStacks[s].Contains(i))).ToArray();

			return new RemoveItemsResult(
				stacksToRemove: stacksToRemove,
				itemsToRemove: itemsToRemove,
				itemsFromKilledStacksToAdd: itemsFromKilledStacksToAdd);
		}

		private void ChangeStackingSettings(StackingSettings newSettings)
		{
			ExecuteOperationAsync(async cancellation =>
			{
				await Task.Run(() =>
				{
					// The new settings are stored before the restack or disassembly, because
					// StackItems reads mStackingSettings.
					StackingSettings oldSettings = mStackingSettings;
					mStackingSettings = newSettings;

					// Turning stacking on restacks and turning it off breaks all stacks up. When
					// the flag is unchanged, another setting changed, so everything is restacked
					// under the new settings.
					if (oldSettings.EnableStacking != newSettings.EnableStacking)
					{
						if (newSettings.EnableStacking)
						{
							RestackAllItems(cancellation);
						}
						else
						{
							DisassembleStacks(cancellation);
						}
					}
					else
					{
						RestackAllItems(cancellation);
					}
				}, cancellation).ConfigureAwait(false);
			});
		}

		private void RestackAllItems(CancellationToken cancellation)
		{
			ImmutableArray<ItemSupplyResult> oldItems = mItems;
			ImmutableArray<ItemsStack> oldStacks = mStacks;
			// All stacks are flattened back into one list with the loose items, so stacks are
			// rebuilt from scratch.
			ImmutableArray<ItemSupplyResult> itemsToProcess = oldItems.AddRange(oldStacks.SelectMany(s => s.Items));

			// No available stacks are passed in, so every resulting stack is new. The event then
			// removes all old stacks and adds all new ones.
			ViewModels.Gallery.StackItemsResult stackResult = StackItems(
				availableStacks: Enumerable.Empty<ItemsStack>(),
				supplyResults: itemsToProcess,
				cancellation: cancellation);

			cancellation.ThrowIfCancellationRequested();

			mItems = stackResult.NonStackedItems.ToImmutableArray();
			mStacks = stackResult.NewStacks.ToImmutableArray();

			RaiseChangedEvent(new StackingStateChange(
				itemsToAdd: mItems.Except(oldItems).ToArray(),
				itemsToRemove: oldItems.Except(mItems).ToArray(),
				stacksToAdd: mStacks,
				stacksToRemove: oldStacks));
		}

		private void DisassembleStacks(CancellationToken cancellation)
		{
			// With no stacks there is nothing to break up, and no event is raised.
			if (mStacks.Length == 0)
			{
				return;
			}

			// The set keeps an item that sits in more than one stack from being added twice.
			HashSet<ItemSupplyResult> itemsFromStacks = mStacks.SelectMany(s => s.Items).ToHashSet();
			ImmutableArray<ItemSupplyResult> newItems = mItems.AddRange(itemsFromStacks);

			ImmutableArray<ItemsStack> oldStacks = mStacks;

			// Both the item list and the stack list are written after this check.
			cancellation.ThrowIfCancellationRequested();

			mItems = newItems;
			mStacks = mStacks.Clear();

			RaiseChangedEvent(new StackingStateChange(
				itemsToAdd: itemsFromStacks,
				itemsToRemove: Enumerable.Empty<ItemSupplyResult>(),
				stacksToAdd: Enumerable.Empty<ItemsStack>(),
				stacksToRemove: oldStacks));
		}

		private void HandleItemRenamed(IBaseItem item)
		{ }

		private ViewModels.Gallery.StackItemsResult StackItems(IEnumerable<ItemsStack> availableStacks, IEnumerable<ItemSupplyResult> supplyResults, CancellationToken cancellation)
		{
			if (mCurrentStateService.ItemsMode == ItemsSupplyMode.ReferencesView)
			{
				return StackItemsForReferencesView(availableStacks, supplyResults, cancellation);
			}

			var stackAction = new ViewModels.Gallery.StackItemsAction(mFilenameAnalizer, availableStacks, supplyResults, mStackingSettings, cancellation);

			return stackAction.Execute();
		}

		private ViewModels.Gallery.StackItemsResult StackItemsForReferencesView(IEnumerable<ItemsStack> availableStacks, IEnumerable<ItemSupplyResult> supplyResults, CancellationToken cancellation)
		{
			var stackAction = new ViewModels.Gallery.StackExternalReferencesAction(availableStacks, supplyResults, cancellation);

			return stackAction.Execute();
		}

		private void RaiseChangedEvent(StackingStateChange change)
		{
			// Handlers run synchronously inside the running operation, before it finishes.
			Changed?.Invoke(this, new SingleValueEventArgs<StackingStateChange>(change));
		}

		private void OnStackingSettingsChangedEventHandler(object sender, OldNewValueEventArgs<StackingSettings> e)
		{
			ChangeStackingSettings(e.NewValue);
		}

		private void OnPreviousStageChangedEventHandler(object sender, SingleValueEventArgs<ItemsViewPipelineFilteringStageItemsChange> e)
		{
			ProcessPreviousStateChange(e.Value);
		}

		/// <summary>
		/// Only FileName changes are handled. They are queued on the dispatcher at SystemIdle
		/// priority rather than handled on the thread that raised the event.
		/// </summary>
		private void OnItemsContainerItemsChandedEventHandler(object sender, ObjectChangeEventArgs<IBaseItem> e)
		{
			if (e.PropertyName == nameof(IBaseItem.FileName))
			{
				mDispatcher.BeginInvoke(() => HandleItemRenamed(e.Object), DispatcherPriority.SystemIdle);
			}
		}

		/// <summary>
		/// Removing the settings handler is harmless in ReferencesView mode, where it was never
		/// added.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();

			mPreviousStage.ItemsChanged -= OnPreviousStageChangedEventHandler;
			mPreviousStage.ItemChanged -= OnItemsContainerItemsChandedEventHandler;

			mCurrentStateService.StackingSettingsChanged -= OnStackingSettingsChangedEventHandler;
		}
	}
}
