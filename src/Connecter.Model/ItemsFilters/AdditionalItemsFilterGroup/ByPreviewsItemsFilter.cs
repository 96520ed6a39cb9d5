/*
 * Maintains a "has previews" filter over the items of one attached container by sorting each item
 * into one of two sets, with previews or without, and letting the inversion flag choose which set
 * the filter tests. An ItemsContainerTracker feeds container changes into OnProcessItems, which
 * updates the sets, and then into OnUpdate, which publishes ItemsCount and raises the availability
 * notification. Added items are decided at once from in-memory flags where possible; the rest are
 * resolved by an asynchronous workspace query, whose completion publishes the count again on the
 * dispatcher. Detaching discards both sets and starts empty ones, so AttachToContainer must run
 * before the filter matches anything.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter;
using Connecter.Services;
using Connecter.DataAccess;
using System.Threading;

namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
	internal class ByPreviewsItemsFilter
		: ItemsFilterPluginBase
		, IDynamicItemsFilterPlugin
	{
		public const string FilterID = "Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup.ByPreviewsItemsFilter";

		private readonly IItemTypeSystem mTypeSystem;
		private readonly IDispatcherService mDispatcher;
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

		/// <summary>
		/// Sets shared with the current tracker through its state argument; replaced as a whole on
		/// every detach.
		/// </summary>
		private FilterStates mStates;

		/// <summary>
		/// Whichever of mStates' two sets the filter currently tests: NonInvertedState when not
		/// inverted, InvertedState when inverted.
		/// </summary>
		private FilterState mCurrentState;

		/// <summary>
		/// Rebuilt whenever the type system's extensions change, so preview support is judged by
		/// the current extensions.
		/// </summary>
		private IItemTypeResolver mTypeResolver;

		private ItemsContainerTracker<UpdateInfo> mContainerTracker;

		public event NotifyCollectionChangedEventHandler EntriesChanged;

		public event NotifyCollectionChangedEventHandler ActiveEntriesChanged;

		public override FilterPluginType FilterPluginType => FilterPluginType.Additional;

		public override string IconResourceName => "ByPreviewsFilterIconGeometry";

		public override TooltipConfiguration TooltipConfiguration => new TooltipConfiguration { Tooltip = "Filter assets with previews" };

		public string DynamicEntriesDisplayName => string.Empty;

		public bool IsSubfilter => false;

		/// <summary>
		/// No dynamic entries exist, so the entry activation methods below have nothing to act on.
		/// </summary>
		public IEnumerable<IDynamicFilterPluginEntry> DynamicEntries => Enumerable.Empty<IDynamicFilterPluginEntry>();

		public ByPreviewsItemsFilter( IItemTypeSystem typeSystem, IDispatcherService dispatcher, IWorkspaceServiceProvider workspaceServiceProvider, ItemsFiltersPluginGroupBase group )
			: base( group, FilterID )
		{
			mTypeSystem = typeSystem;
			mDispatcher = dispatcher;
			mWorkspaceServiceProvider = workspaceServiceProvider;

			mTypeSystem.ItemTypeExtensionsChanged += OnItemTypeExtensionsChangedEventHandler;

			DisplayName = "Previews";

			OrderingPriority = 67.0;

			mStates = new FilterStates();
			mCurrentState = mStates.NonInvertedState;

			mTypeResolver = mTypeSystem.CreateTypeResolver();
		} // ctor

		protected override bool TargetsItemCore( IBaseItem item )
		{
			return false;
		} // TargetsItemCore     

		public bool IsSubfilterOf( IDynamicItemsFilterPlugin dynamicFilter )
		{
			return false;
		} // IsSubfilterOf     

		public override void Reset()
		{
			// Deactivate runs after clearing the flag, so the filter is left both off and
			// non-inverted.
			IsInverted = false;
			Deactivate();
		} // Reset     

		public override void AttachToContainer( IItemsContainer container )
		{
			// Detaching first disposes any earlier tracker and starts empty sets, so only one
			// container feeds this filter at a time.
			DetachFromContainer();

			// Passing mStates as state lets every callback write through ctx.State into the sets
			// that belonged to this tracker, even after mStates has been replaced.
			mContainerTracker = new ItemsContainerTracker<UpdateInfo>( mDispatcher, container, OnProcessItems, OnUpdate, trackItemsChanging: false, trackItemsChange: true, state: mStates );
		} // AttachToContainer	

		public override void DetachFromContainer()
		{
			if ( mContainerTracker != null )
			{
				mContainerTracker.Dispose();
				mContainerTracker = null;
			}

			ItemsCount = 0;
			// Clearing before replacing also empties the set captured by any filter already
			// returned from CreateFilter, so such a filter stops matching.
			mStates.ClearItems();
			mStates = new FilterStates();
			mCurrentState = IsInverted ? mStates.InvertedState : mStates.NonInvertedState;
		} // DetachFromContainer 	

		public override ItemsFilter CreateFilter()
		{
			// Capturing the set in a local pins the filter to the set chosen now; a later
			// inversion change or detach does not redirect this filter.
			var state = mCurrentState;
			return new ItemsFilter( this, IsInverted, ( item, _ ) => state.ContainsItem( item ), ( item, _ ) => state.ContainsItem( item ) );
		} // CreateFilter     

		public void ActivateAllEntries()
		{
		} // ActivateAllEntries     

		public void ActivateSingleEntry( IDynamicFilterPluginEntry entry )
		{
		} // ActivateSingleEntry     

		protected override void OnIsInvertedChanged()
		{
			if ( IsInverted )
				mCurrentState = mStates.InvertedState;
			else
				mCurrentState = mStates.NonInvertedState;

			// Switching sets changes the visible count at once, with no need to recheck any item.
			ItemsCount = mCurrentState.ItemsCount;
		} // OnIsInvertedChanged     

		private void OnProcessItems( ItemsContainerTrackerContext<UpdateInfo> ctx )
		{
			var result = new UpdateInfo();
			var states = ( FilterStates )ctx.State;

			ctx.Result = result;

			var changeArgs = ctx.ItemsChangedEventArgs;
			// A change to an item's custom preview count re-sorts only that item, using the
			// in-memory count.
			if ( changeArgs?.PropertyName == "CustomPreviewsCount" )
			{
				result.ItemsAvailableForFiltering = true;
				UpdateStates( states, changeArgs.Object );
			}
			if ( ctx.Action != null )
			{
				if ( ctx.Action == NotifyCollectionChangedAction.Remove )
				{
					foreach ( var item in ctx.Items )
					{
						states.InvertedState.RemoveItem( item );
						states.NonInvertedState.RemoveItem( item );
					}
				}
				else if ( ctx.Action == NotifyCollectionChangedAction.Add )
				{
					ProcessAddedItems( ctx );
				}

				// Set for every add and remove, even when the added items are still waiting on the
				// asynchronous workspace check.
				result.ItemsAvailableForFiltering = true;
			}

			// The update is skipped only when the published count already matches the current set
			// and nothing signalled new data; for example, a removed item that was in neither set
			// changes nothing.
			ctx.CancelUpdate = ( ItemsCount == mCurrentState.ItemsCount ) && !result.ItemsAvailableForFiltering;
		} // OnProcessItems     

		/// <summary>
		/// Items that cannot be decided from in-memory state are batched into a single workspace
		/// query instead of one query each.
		/// </summary>
		private void ProcessAddedItems( ItemsContainerTrackerContext<UpdateInfo> ctx )
		{
			var itemsToCheck = new List<IBaseItem>();

			foreach ( var item in ctx.Items )
			{
				var baseItem = ( BaseItem )item;

				// Items that are uncatalogued or whose type cannot have previews go straight into
				// the no-previews set; items whose custom previews are already loaded are decided
				// from CustomPreviewsCount.
				if ( !baseItem.IsCatalogued || !mTypeResolver.SupportsPreviews( item ) )
					UpdateStates( ( FilterStates )ctx.State, item, hasPreviews: false );
				else if ( baseItem.PreviewsState.HasFlag( ItemPreviewsState.CustomPreviewsLoaded ) )
					UpdateStates( ( FilterStates )ctx.State, item );
				else
					itemsToCheck.Add( baseItem );
			}

			if ( itemsToCheck.Any() )
				CheckItemPreviewsInWorkspace( ctx, itemsToCheck );
		} // ProcessAddedItems     

		private void UpdateStates( FilterStates states, IBaseItem item )
		{
			UpdateStates( states, item, hasPreviews: item.IsCatalogued && ( item.CustomPreviewsCount > 0 ) );
		} // UpdateStates     

		/// <summary>
		/// Moves the item so it sits in exactly one of the two sets; for example, an item whose
		/// preview count rises from 0 to 2 leaves InvertedState and enters NonInvertedState.
		/// </summary>
		private void UpdateStates( FilterStates states, IBaseItem item, bool hasPreviews )
		{
			if ( hasPreviews )
			{
				states.InvertedState.RemoveItem( item );
				states.NonInvertedState.AddItem( item );
			}
			else
			{
				states.NonInvertedState.RemoveItem( item );
				states.InvertedState.AddItem( item );
			}
		} // UpdateStates     

		/// <summary>
		/// Runs after OnProcessItems has returned, so OnUpdate may publish a count that lacks these
		/// items; the completion callback publishes the count again once they are sorted.
		/// </summary>
		private void CheckItemPreviewsInWorkspace( ItemsContainerTrackerContext<UpdateInfo> ctx, List<IBaseItem> itemsToCheck )
		{
			mWorkspaceServiceProvider.StartWorkspaceQueryAsync
			(
				queryContext =>
				{
					var states = ( FilterStates )ctx.State;

					var provider = queryContext.GetDataProvider<IReadOnlyItemPreviewsDataProvider>();

					foreach ( var item in itemsToCheck )
					{
						// Cancellation is checked before each item, so a cancelled batch stops
						// partway and leaves the remaining items in neither set.
						ctx.CancellationToken.ThrowIfCancellationRequested();

						var hasPreviews = provider.HasPreviewsForItem( item.ID );

						UpdateStates( states, item, hasPreviews );
					}
				},
				ctx.CancellationToken
			)
			.WhenDone
			(
				() =>
				{
					// A cancelled query does not publish its partial results.
					if ( ctx.CancellationToken.IsCancellationRequested )
						return;

					ItemsCount = mCurrentState.ItemsCount;
					OnItemsAvailableForFiltering();
				},
				mDispatcher.DispatcherTaskScheduler
			);
		} // CheckItemPreviewsInWorkspace     

		/// <summary>
		/// Skipped when the tracker has cancelled this pass, so a superseded pass never overwrites
		/// the count.
		/// </summary>
		private void OnUpdate( ItemsContainerTrackerContext<UpdateInfo> ctx )
		{
			if ( ctx.CancellationToken.IsCancellationRequested )
				return;

			ItemsCount = mCurrentState.ItemsCount;

			if ( ctx.Result.ItemsAvailableForFiltering )
				OnItemsAvailableForFiltering();
		} // OnUpdate     

		private void OnItemTypeExtensionsChangedEventHandler( object sender, EventArgs e )
		{
			mTypeResolver = mTypeSystem.CreateTypeResolver();
		} // OnItemTypeExtensionsChangedEventHandler     

		#region Classes

		/// <summary>
		/// A concurrent dictionary used as a set; every stored value is 0 and only the keys matter.
		/// </summary>
		private class FilterState
		{
			private readonly ConcurrentDictionary<IBaseItem, int> mItems;

			public int ItemsCount => mItems.Count;

			public FilterState()
			{
				mItems = new ConcurrentDictionary<IBaseItem, int>();
			} // ctor

			public bool ContainsItem( IBaseItem item )
			{
				return mItems.ContainsKey( item );
			} // ContainsItem     

			public void AddItem( IBaseItem item )
			{
				// Adding an item that is already present leaves the set unchanged, so duplicates
				// are harmless.
				mItems.TryAdd( item, 0 );
			} // AddItem     

			public void RemoveItem( IBaseItem item )
			{
				mItems.TryRemove( item, out int r );
			} // RemoveItem     

			public void ClearItems()
			{
				mItems.Clear();
			} // ClearItems     
		} // FilterState

		private class FilterStates
		{
			public FilterState NonInvertedState;
			public FilterState InvertedState;

			public FilterStates()
			{
				NonInvertedState = new FilterState();
				InvertedState = new FilterState();
			} // ctor

			public void ClearItems()
			{
				NonInvertedState.ClearItems();
				InvertedState.ClearItems();
			} // ClearItems
		} // FilterStates

		/// <summary>
		/// Result of one processing pass, read by OnUpdate to decide whether to signal that
		/// filtering data changed.
		/// </summary>
		private class UpdateInfo
		{
			public bool ItemsAvailableForFiltering;
		} // UpdateInfo

		#endregion Classes
	} // ByPreviewsItemsFilter
} // namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
