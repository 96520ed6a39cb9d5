/*
 * Supplies the items carried by a set of selected tags into an items container and keeps that
 * container in step as tags, their children, their items and the intersect setting change. The
 * constructor records each selected tag with its show-files-in-subtags setting and subscribes to
 * the tags it watches. Supplying runs on a background task that rebuilds mItemEntries, a map from
 * each item to the GUIDs of the watched tags carrying it. The loaded items are then added,
 * filtered to the intersection of the selected tags when more than one is selected and
 * intersection is on. Later changes go through container tasks that update mItemEntries and add or
 * remove items, and OnDispose drops the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Connecter.Model.BusinessObjects;
using Connecter.Model.Tags;

using sybelio.IO;

namespace Connecter.Model
{
	internal class ItemsFromTagsSupplyAction : ItemsSupplyActionBase
	{
		#region Constructor

		public ItemsFromTagsSupplyAction(IItemTypeSystem typeSystem,
			ISettingsManager settingsManager,
			IEnumerable<ITag> tags,
			ICurrentStateService stateService)
			: base(typeSystem, settingsManager)
		{
			mCurrentStateService = stateService;

			// Records each selected tag with its subtags setting as it is now; CanSupplyItems
			// compares against this record. ToDictionary throws if the same tag is passed twice.
			mSelectedTagEntries = tags.ToDictionary(t => t, t => t.GetShowFilesInSubtagsDataToUseWhenSupplying());

			mAllTags = new HashSet<ITag>();
			mItemEntries = new Dictionary<IBaseItem, ItemEntry>();
			foreach (var tagEntry in mSelectedTagEntries)
			{
				var rootTag = tagEntry.Key;
				var subtagsData = tagEntry.Value;

				// With subtags enabled, the whole subtree is watched, including child changes, so
				// that new children can be picked up; otherwise only the root's own items are
				// watched.
				if (subtagsData.IsEnabled)
				{
					foreach (var tag in rootTag.DescendantsAndSelf())
					{
						// Add returns false for a tag already watched through another selected
						// root, which keeps handlers from being attached twice.
						if (mAllTags.Add(tag))
						{
							tag.ItemsChanged += OnTagItemsChangedEventHandler;
							tag.ChildrenChanged += OnTagChildrenChangedEventHandler;
						}
					}
				}
				else
				{
					if (mAllTags.Add(rootTag))
					{
						rootTag.ItemsChanged += OnTagItemsChangedEventHandler;
					}
				}
			}

			MessageBus.RegisterEventHandler<TagAdded>(OnTagAddedDomainEventHandler);
			MessageBus.RegisterEventHandler<TagRemoved>(OnTagRemovedDomainEventHandler);

			mCurrentStateService.IntersectTagsChanged += OnCurrentStateServiceIntersectTagsChangedEventHandler;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Returns true only while the current state matches what was recorded at construction.
		/// Example: recorded {A, B} and selection {A, C} gives equal counts, but B is not found, so
		/// the result is false.
		/// </summary>
		public override bool CanSupplyItems(ICurrentStateService stateService)
		{
			if (mSelectedTagEntries.Count == 0 ||
				stateService.ItemsMode != ItemsSupplyMode.Normal ||
				mSelectedTagEntries.Count != stateService.TagsSelection.SelectedTags.Count())
			{
				return false;
			}

			foreach (var selectedTagEntry in mSelectedTagEntries)
			{
				var tag = selectedTagEntry.Key;

				if (!stateService.TagsSelection.SelectedTags.Any(c => c.Equals(tag)))
				{
					return false;
				}

				// A changed subtags setting means the watched tag set no longer fits, so this
				// action cannot serve the request.
				if (tag.GetShowFilesInSubtagsDataToUseWhenSupplying() != selectedTagEntry.Value)
				{
					return false;
				}
			}
			return true;
		}

		#endregion

		#region Protected methods

		protected override void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
		{
			// Reads the intersect flag once per supply; later toggles arrive through
			// OnCurrentStateServiceIntersectTagsChangedEventHandler.
			mIntersectTags = mCurrentStateService.IntersectTags;

			// Only tagged items whose file name passes this filter are loaded by LoadItemsFromTag.
			var includeFilter = FilesFilter.FromString(mTypeSystem.GlobalFileTypesList);

			var supplyContext = new ItemsSupplyContext(subscription, includeFilter);

			SupplyItemsFromSelectedTags(supplyContext);
		}

		/// <summary>
		/// Accepts an item only if it is catalogued and at least one watched tag contains it.
		/// </summary>
		protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
		{
			if (item.IsCatalogued && mAllTags.Any(t => t.ContainsItem(item)))
			{
				result = new ItemSupplyResult(item);
				return true;
			}
			result = null;
			return false;
		}

		protected override void OnAddingItem(IBaseItem item)
		{
			base.OnAddingItem(item);

			ItemEntry entry = null;
			if (!mItemEntries.TryGetValue(item, out entry))
			{
				entry = new ItemEntry();
				mItemEntries.Add(item, entry);
			}

			// Records which watched tags carry the item, so that later tag removals and
			// intersection checks see it.
			entry.TagGUIDs.AddRange(item.GetTags()
				.Where(t => mAllTags.Contains(t))
				.Select(t => t.Guid));
		}

		protected override void OnRemovingItem(IBaseItem item)
		{
			base.OnRemovingItem(item);

			mItemEntries.Remove(item);
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Error goes to SupplyError and cancellation goes to CancelSupply. On completion the token
		/// is checked again, because it can be signalled after the background work has returned; in
		/// that case the results are dropped and nothing is added.
		/// </summary>
		private void SupplyItemsFromSelectedTags(ItemsSupplyContext supplyContext)
		{
			GetItemsFromSelectedTagsAsync(supplyContext)
				.CaptureContext()
				.OnError(ex =>
				{
					SupplyError(ex, supplyContext.Subscription);
					return;
				})
				.OnCanceled(() =>
				{
					CancelSupply(supplyContext.Subscription);
					return;
				})
				.WhenDone(items =>
				{
					if (supplyContext.CancellationToken.IsCancellationRequested)
					{
						CancelSupply(supplyContext.Subscription);
						return;
					}

					AddItemsToContainer(items);

					EndSupply(supplyContext.Subscription);
					return;
				});
		}

		private Task<List<IBaseItem>> GetItemsFromSelectedTagsAsync(ItemsSupplyContext supplyContext)
		{
			// Passing the token means a token cancelled before the task starts leaves the task
			// cancelled and routes to OnCanceled.
			return Task.Run(() =>
			{
				LoadItemsFromSelectedTags(supplyContext);

				return mItemEntries.Keys.ToList();
			}, supplyContext.CancellationToken);
		}

		private void LoadItemsFromSelectedTags(ItemsSupplyContext supplyContext)
		{
			// Clearing first makes each supply run rebuild the item map from scratch.
			mItemEntries.Clear();

			foreach (var tagEntry in mSelectedTagEntries)
			{
				var rootTag = tagEntry.Key;
				var subtagsData = tagEntry.Value;

				if (subtagsData.IsEnabled)
				{
					foreach (var tag in rootTag.DescendantsAndSelf())
					{
						// Throwing here under the task's own token makes the task end as cancelled
						// rather than faulted.
						supplyContext.CancellationToken.ThrowIfCancellationRequested();

						LoadItemsFromTag(supplyContext, tag);
					}
				}
				else
				{
					supplyContext.CancellationToken.ThrowIfCancellationRequested();

					LoadItemsFromTag(supplyContext, rootTag);
				}
			}
		}

		/// <summary>
		/// An item under several watched tags gets one entry that collects every tag's GUID.
		/// Example: an item tagged with A and its child A1 ends with {A, A1}.
		/// </summary>
		private void LoadItemsFromTag(ItemsSupplyContext supplyContext, ITag tag)
		{
			var taggedItems = tag.GetTaggedItems()
				.Where(i => supplyContext.GlobalFileTypesIncludeFilter.ContainsFile(i.FileName.Value));

			foreach (var item in taggedItems)
			{
				ItemEntry entry = null;
				if (!mItemEntries.TryGetValue(item, out entry))
				{
					entry = new ItemEntry();
					mItemEntries.Add(item, entry);
				}
				entry.TagGUIDs.Add(tag.Guid);
			}
		}
		
		/// <summary>
		/// For each selected root, the item must carry the root or one of its descendants. Example:
		/// roots A (child A1) and B; an item with {A1, B} passes, and an item with {A1} fails on B.
		/// </summary>
		private bool IsItemInIntersection(ItemEntry entry)
		{
			foreach (var tagEntry in mSelectedTagEntries)
			{
				var rootTag = tagEntry.Key;

				var containsTags = rootTag.DescendantsAndSelf()
					.Any(c => entry.TagGUIDs.Contains(c.Guid));

				if (!containsTags)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Newly watched tags that already hold items are fed through HandleItemsAddedToTag, so
		/// their items reach the container.
		/// </summary>
		private void AddSubtag(ITag tag)
		{
			foreach (var subtag in tag.DescendantsAndSelf())
			{
				if (mAllTags.Add(subtag))
				{
					subtag.ItemsChanged += OnTagItemsChangedEventHandler;
					subtag.ChildrenChanged += OnTagChildrenChangedEventHandler;

					if (subtag.HasTaggedItems())
					{
						HandleItemsAddedToTag(subtag, subtag.GetTaggedItems());
					}
				}
			}
		}

		/// <summary>
		/// Unwatches the tag and its subtree right away. The container task then strips their GUIDs
		/// from every entry, and an item left with no GUIDs is dropped from both the map and the
		/// container.
		/// </summary>
		private void RemoveTag(ITag tag, bool removedFromSelected)
		{
			foreach (var childTag in tag.DescendantsAndSelf())
			{
				mAllTags.Remove(childTag);

				childTag.ItemsChanged -= OnTagItemsChangedEventHandler;
				childTag.ChildrenChanged -= OnTagChildrenChangedEventHandler;

				if (removedFromSelected)
				{
					mSelectedTagEntries.Remove(childTag);
				}
			}

			mItemsContainerTasksManager
				.StartContainerTask((container, ct) =>
				{
					// Items are collected first and removed after the loops, because removing from
					// mItemEntries while enumerating it would throw.
					var removedItems = new List<IBaseItem>();
					foreach (var childTag in tag.DescendantsAndSelf())
					{
						var childTagGUID = childTag.Guid;

						foreach (var entryKvp in mItemEntries)
						{
							var entry = entryKvp.Value;

							if (entry.TagGUIDs.Remove(childTagGUID) &&
								entry.TagGUIDs.Count == 0)
							{
								removedItems.Add(entryKvp.Key);
							}
						}
					}

					if (removedItems.Count == 0)
					{
						return;
					}

					foreach (var item in removedItems)
					{
						mItemEntries.Remove(item);

						container.Remove(item);
					}
				},
				"Error while modifying ItemsContainer!");
		}

		/// <summary>
		/// With a single selected tag, or with intersection off, every item is added directly;
		/// otherwise only items passing IsItemInIntersection are added.
		/// </summary>
		private void AddItemsToContainer(IEnumerable<IBaseItem> items)
		{
			if (mSelectedTagEntries.Count == 1 || !mIntersectTags)
			{
				mItemsContainer.AddRange(items.CreateSupplyResults());
			}
			else
			{
				mItemsContainerTasksManager
					.StartContainerTask((container, ct) =>
					{
						var resultsToAdd = new List<IBaseItem>();
						foreach (var item in items)
						{
							ItemEntry entry = null;
							if (mItemEntries.TryGetValue(item, out entry))
							{
								var isItemInIntersection = IsItemInIntersection(entry);

								if (isItemInIntersection)
								{
									resultsToAdd.Add(item);
								}
							}
						}

						mItemsContainer.AddRange(resultsToAdd.CreateSupplyResults());
					},
					"Error while modifying ItemsContainer!");
			}
		}

		/// <summary>
		/// Records the tag's GUID on each item and forwards only items not yet in the container.
		/// AddItemsToContainer then applies the intersection filter.
		/// </summary>
		private void HandleItemsAddedToTag(ITag tag, IEnumerable<IBaseItem> items)
		{
			mItemsContainerTasksManager
				.StartContainerTask((container, ct) =>
				{
					var resultsToAdd = new List<IBaseItem>();
					foreach (var item in items)
					{
						ItemEntry entry = null;
						if (!mItemEntries.TryGetValue(item, out entry))
						{
							entry = new ItemEntry();
							mItemEntries.Add(item, entry);
						}

						entry.TagGUIDs.Add(tag.Guid);

						if (!mItemsContainer.Contains(item))
						{
							resultsToAdd.Add(item);
						}
					}

					if (resultsToAdd.Any())
					{
						AddItemsToContainer(resultsToAdd);
					}
				},
				"Error while modifying ItemsContainer!");
		}

		/// <summary>
		/// Events from a tag that is no longer watched are ignored.
		/// </summary>
		private void HandleItemsRemovedFromTag(ITag tag, IEnumerable<IBaseItem> items)
		{
			if (!mAllTags.Contains(tag))
			{
				return;
			}

			mItemsContainerTasksManager
				.StartContainerTask((container, ct) =>
				{
					var resultsToRemove = new List<IBaseItem>();
					foreach (var item in items)
					{
						ItemEntry entry = null;
						if (mItemEntries.TryGetValue(item, out entry))
						{
							var tagGUIDs = entry.TagGUIDs;

							tagGUIDs.Remove(tag.Guid);

							// No watched tag carries the item any more, so it leaves both the map
							// and the container.
							if (tagGUIDs.Count == 0)
							{
								if (mItemsContainer.Contains(item))
								{
									resultsToRemove.Add(item);
								}
								mItemEntries.Remove(item);
							}
							else if (mSelectedTagEntries.Count > 1 && mIntersectTags)
							{
								var isItemInIntersection = IsItemInIntersection(entry);
								if (!isItemInIntersection)
								{
									if (mItemsContainer.Contains(item))
									{
										resultsToRemove.Add(item);
									}
								}
							}
						}
					}

					if (resultsToRemove.Any())
					{
						foreach (var item in resultsToRemove)
						{
							container.Remove(item);
						}
					}
				},
				"Error while modifying ItemsContainer!");
		}

		#endregion

		#region Events

		/// <summary>
		/// A new tag is picked up only if its parent is already watched and the first ancestor
		/// found among the selected roots has subtags enabled.
		/// </summary>
		private void OnTagAddedDomainEventHandler(TagAdded evnt)
		{
			var tag = evnt.Tag;
			if (!tag.IsRoot &&
				!mAllTags.Contains(tag) &&
				mAllTags.Contains(tag.Parent))
			{
				var rootTag = tag.Ancestors()
					.FirstOrDefault(a => mSelectedTagEntries.ContainsKey(a));
				
				if (rootTag != null)
				{
					var rootSubtagsData = mSelectedTagEntries[rootTag];

					if (rootSubtagsData.IsEnabled)
					{
						AddSubtag(tag);
					}
				}
			}
		}

		/// <summary>
		/// Removing a watched tag also unwatches its watched descendants and drops any of them from
		/// the selected entries.
		/// </summary>
		private void OnTagRemovedDomainEventHandler(TagRemoved evnt)
		{
			var tag = evnt.Tag;
			if (mAllTags.Contains(tag))
			{
				foreach (var childTag in tag.DescendantsAndSelf()
					.Where(t => mAllTags.Contains(t)))
				{
					RemoveTag(childTag, removedFromSelected: true);
				}
			}
		}

		/// <summary>
		/// Move is excluded because the children stay in the tree. OldItems is checked for null
		/// because some actions, such as Reset, may not supply old items. Selected roots are not
		/// removed here.
		/// </summary>
		private void OnTagChildrenChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (ITag tag in e.NewItems)
				{
					if (!mAllTags.Contains(tag))
					{
						AddSubtag(tag);
					}
				}
			}
			else if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move)
			{
				foreach (ITag tag in e.OldItems)
				{
					if (!mSelectedTagEntries.Keys.Contains(tag))
					{
						RemoveTag(tag, removedFromSelected: false);
					}
				}
			}
		}

		/// <summary>
		/// The sender is the tag whose item collection changed; only Add and Remove are handled.
		/// </summary>
		private void OnTagItemsChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
		{
			var tag = (ITag)sender;

			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				var removedItems = e.OldItems.Cast<IBaseItem>();

				HandleItemsRemovedFromTag(tag, removedItems);
			}
			else if (e.Action == NotifyCollectionChangedAction.Add)
			{
				var addedItems = e.NewItems.Cast<IBaseItem>();

				HandleItemsAddedToTag(tag, addedItems);
			}
		}

		/// <summary>
		/// Turning intersection on removes container items that fail the check; turning it off puts
		/// back every mapped item missing from the container. With one selected tag, intersection
		/// has no effect, so the task returns early.
		/// </summary>
		private void OnCurrentStateServiceIntersectTagsChangedEventHandler(object sender, EventArgs e)
		{
			mIntersectTags = mCurrentStateService.IntersectTags;

			mItemsContainerTasksManager
				.StartContainerTask((container, ct) =>
				{
					if (mSelectedTagEntries.Count == 1)
					{
						return;
					}

					if (mIntersectTags)
					{
						var itemsToRemove = new List<IBaseItem>();
						foreach (var entryKvp in mItemEntries)
						{
							var item = entryKvp.Key;
							var entry = entryKvp.Value;

							var isItemInIntersection = IsItemInIntersection(entry);
							if (!isItemInIntersection &&
								mItemsContainer.Contains(item))
							{
								itemsToRemove.Add(item);
							}
						}

						mItemsContainer.RemoveRange(itemsToRemove);
					}
					else
					{
						foreach (var entryKvp in mItemEntries)
						{
							var item = entryKvp.Key;

							if (!mItemsContainer.Contains(item))
							{
								mItemsContainer.Add(new ItemSupplyResult(item));
							}
						}
					}
				},
				"Error while modifying ItemsContainer!");
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Detaches the message bus, state service and tag handlers that are still attached, then
		/// clears all maps.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();

			MessageBus.UnregisterEventHandler<TagAdded>(OnTagAddedDomainEventHandler);
			MessageBus.UnregisterEventHandler<TagRemoved>(OnTagRemovedDomainEventHandler);

			mCurrentStateService.IntersectTagsChanged -= OnCurrentStateServiceIntersectTagsChangedEventHandler;

			foreach (var tag in mAllTags)
			{
				tag.ItemsChanged -= OnTagItemsChangedEventHandler;
				tag.ChildrenChanged -= OnTagChildrenChangedEventHandler;
			}

			mItemEntries.Clear();
			mAllTags.Clear();
			mSelectedTagEntries.Clear();
		}

		#endregion

		#region Fields

		/// <summary>
		/// Every tag whose events are currently handled; the selected roots plus their subtrees
		/// where subtags are enabled.
		/// </summary>
		private readonly HashSet<ITag> mAllTags;
		private readonly Dictionary<ITag, ShowFilesInSubtagsData> mSelectedTagEntries;

		/// <summary>
		/// Item-to-tag-GUID map shared by the background load and the container tasks; an item with
		/// no GUIDs is removed from it.
		/// </summary>
		private readonly Dictionary<IBaseItem, ItemEntry> mItemEntries;

		private readonly ICurrentStateService mCurrentStateService;
		private bool mIntersectTags;

		#endregion

		#region Type definitions

		/// <summary>
		/// The set of watched tag GUIDs carrying one item; it decides removal and intersection.
		/// </summary>
		private sealed class ItemEntry
		{
			public readonly HashSet<Guid> TagGUIDs = new HashSet<Guid>();
		}

		#endregion
	}
}
