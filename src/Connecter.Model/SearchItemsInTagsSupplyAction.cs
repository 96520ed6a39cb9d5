/*
 * Fills the items container with items that carry a chosen set of tags, or any of their subtags,
 * and also match a search string. A background pass walks each tag and its descendants, keeps only
 * items not yet supplied that pass the intersection test, searches them and adds the hits, while
 * mSuppliedItems records what this action added. When that pass is done, the action subscribes to
 * tagging and untagging messages, and each message adds or removes items as container tasks. A
 * resupply pass walks the tags again and adds only hits whose file path is not already in the
 * container. Disposal releases the search service, clears the record and unsubscribes.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.Model
{
	internal class SearchItemsInTagsSupplyAction : ItemsSupplyActionBase
	{
		private readonly IEnumerable<ITag> mTags;
		/// <summary>
		/// True makes IsInAllTags require every chosen tag branch on an item; false lets any tagged
		/// item through.
		/// </summary>
		private readonly bool mIntersectTags;
		private readonly ItemsSearchService mSearchService;
		/// <summary>
		/// Items this action has put into the container. Filters check it before searching so
		/// nothing is added twice, and the untag handler looks here to find what it may remove.
		/// </summary>
		private readonly HashSet<IBaseItem> mSuppliedItems;
		
		public SearchItemsInTagsSupplyAction(IItemTypeSystem typeSystem, ISettingsManager settingsManager, IImageFilesManager imageFilesManager, IEnumerable<ITag> tags, string searchString, ItemsSearchOptions searchOptions, bool intersectTags) : base(typeSystem, settingsManager)
		{
			mTags = tags;
			mIntersectTags = intersectTags;
			mSuppliedItems = new HashSet<IBaseItem>();
			mSearchService = new ItemsSearchService(imageFilesManager, searchString, searchOptions);
		}

		public override bool CanSupplyItems(ICurrentStateService stateService)
		{
			return false;
		}

		protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
		{
			// An item this action has already supplied gets no result here.
			if (!mSuppliedItems.Contains(item))
			{
				// The search runs on a one-item array with no cancellation, and a null first
				// result means the item did not match.
				var search = mSearchService.Search(new[] { item }, CancellationToken.None);
				var res = search.FirstOrDefault();

				if (res != null)
				{
					result = new ItemSupplyResult(item, res.Weight);
					return true;
				}
			}

			result = null;
			return false;
		}

		protected override void OnSupplyItems(SupplySubscription<IItemsContainer> subscription)
		{
			// Errors go to SupplyError and cancellation goes to CancelSupply. WhenDone ends the
			// supply and only after that subscribes to tag events, so the handlers never run
			// alongside the initial pass.
			SupplyItemsAsync(subscription.CancellationToken)
				.CaptureContext()
				.OnError(ex =>
				         	{
				         		SupplyError(ex, subscription);
				         	})
				.OnCanceled(() =>
				            	{
				            		CancelSupply(subscription);
				            	})
				.WhenDone(() =>
				          	{
				          		EndSupply(subscription);
				          		AttachToDomainEvents();
				          	});
		}

		protected override void OnItemsSuppliesWhenCompleted()
		{
			// Runs as a container task with the given error text and walks the same tags as
			// SupplyItemsAsync, but through the path-checking ResupplyItemsFromTag.
			mItemsContainerTasksManager.StartContainerTask(
				(container, cancellation) =>
				{
					if (mTags.Any())
					{
						foreach (var tag in mTags.DescendantsAndSelf())
						{
							cancellation.ThrowIfCancellationRequested();
							ResupplyItemsFromTag(tag, cancellation);
						}
					}
				}, "Error while modifying ItemsContainer!");
		}

		private Task SupplyItemsAsync(CancellationToken cancellation)
		{
			return Task.Run(() =>
			{
				// An empty tag list supplies nothing, and the task still completes normally.
				if (mTags.Any())
				{
					foreach (var tag in mTags.DescendantsAndSelf())
					{
						// Cancellation is checked between tags, and the search inside each tag
						// gets the same token.
						cancellation.ThrowIfCancellationRequested();
						SupplyItemsFromTag(tag, cancellation);
					}
				}
			});
		}

		private void ResupplyItemsFromTag(ITag tag, CancellationToken cancellation)
		{
			// ToArray evaluates the filter once, before the loop below starts adding to
			// mSuppliedItems.
			var items = tag.GetTaggedItems().Where(i => !mSuppliedItems.Contains(i) && IsInAllTags(i)).ToArray();

			if (items.Any())
			{
				var search = mSearchService.Search(items, cancellation);

				if (search.Any())
				{
					foreach (var r in search)
					{
						// A hit whose file path is already in the container is skipped and not
						// recorded, so a later untag message will not remove that entry.
						if (!mItemsContainer.ContainsWithPath(r.Result.FilePath))
						{
							mSuppliedItems.Add(r.Result);
							mItemsContainer.Add(r);
						}
					}
				}
			}
		}
		
		private void SupplyItemsFromTag(ITag tag, CancellationToken cancellation)
		{
			var items = tag.GetTaggedItems().Where(i => !mSuppliedItems.Contains(i) && IsInAllTags(i)).ToArray();

			if (items.Any())
			{
				var search = mSearchService.Search(items, cancellation);

				if (search.Any())
				{
					// Unlike ResupplyItemsFromTag, hits are added in bulk with no file path check.
					// Items that did not match stay unrecorded and are searched again under every
					// later tag that carries them.
					mSuppliedItems.AddRange(search.Select(r => r.Result));
					mItemsContainer.AddRange(search);
				}
			}
		}

		/// <summary>
		/// In the intersection an item carries each of the tags, itself or through one of its subtags.
		/// </summary>
		private bool IsInAllTags(IBaseItem item)
		{
			var itemTags = item.GetTags().ToArray();
			// Example: with chosen tags A and B and intersection on, an item tagged A1 (a child of
			// A) and B passes, but an item tagged only A1 fails. With intersection off, every item
			// passes.
			return !mIntersectTags || mTags.All(t => t.DescendantsAndSelf().Any(itemTags.Contains));
		}

		private void AttachToDomainEvents()
		{
			MessageBus.RegisterEventHandler<ItemsTagged>(OnItemsTaggedDomainEventHandler);
			MessageBus.RegisterEventHandler<ItemsUntagged>(OnItemsUntaggedDomainEventHandler);
		}

		private void DetachFromDomainEvents()
		{
			MessageBus.UnregisterEventHandler<ItemsTagged>(OnItemsTaggedDomainEventHandler);
			MessageBus.UnregisterEventHandler<ItemsUntagged>(OnItemsUntaggedDomainEventHandler);
		}

		private void OnItemsTaggedDomainEventHandler(ItemsTagged evnt)
		{
			mItemsContainerTasksManager.StartContainerTask(
				(container, token) =>
				{
					var items = new List<IBaseItem>();

					// Only items not yet supplied are considered. Each must pass
					// ContainsAnyElementsFrom on the chosen tags and also the intersection test.
					foreach (var item in evnt.Items.Where(i => !mSuppliedItems.Contains(i)))
					{
						if (mTags.ContainsAnyElementsFrom(item.GetTags()) && IsInAllTags(item))
						{
							items.Add(item);
						}
					}

					if (items.Any())
					{
						var search = mSearchService.Search(items, token);

						if (search.Any())
						{
							mItemsContainer.AddRange(search);
							mSuppliedItems.AddRange(search.Select(r => r.Result));
						}
					}
				}, "Error while modifying ItemsContainer!");
		}

		private void OnItemsUntaggedDomainEventHandler(ItemsUntagged evnt)
		{
			mItemsContainerTasksManager.StartContainerTask(
				(container, token) =>
				{
					var items = new List<IBaseItem>();

					// Only items this action supplied can be removed. One is removed when, after
					// untagging, it fails the tag check or the intersection test.
					foreach (var item in evnt.Items.Where(i => mSuppliedItems.Contains(i)))
					{
						if (!mTags.ContainsAnyElementsFrom(item.GetTags()) || !IsInAllTags(item))
						{
							items.Add(item);
						}
					}

					if (items.Any())
					{
						mItemsContainer.RemoveRange(items);
						mSuppliedItems.RemoveRange(items);
					}
				}, "Error while modifying ItemsContainer!");
		}

		protected override void OnDispose()
		{
			// The search service is disposed and the record cleared before the event handlers are
			// unregistered.
			base.OnDispose();
			mSearchService.Dispose();
			mSuppliedItems.Clear();
			DetachFromDomainEvents();
		}
	}
}
