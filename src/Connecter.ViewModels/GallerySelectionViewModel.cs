/*
 * Keeps a list of selected gallery view models in step with a model-side Gallery.ItemsSelection.
 * The public methods change both sides while an EventCascadeGuard is active, so the
 * CollectionChanged handler on SelectedItems ignores those changes. Changes made to SelectedItems
 * from outside go through that handler, which turns each add, remove, replace or reset into a call
 * on the model selection. Restore calls only act after ResetSelection and until the next outside
 * change to the collection. StartDifferedSelection leaves the guard active until the third
 * callback it passes to GalleryViewModelDefferedSelection runs.
 */
using System;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels.Gallery;
using sybelio.Collections;
using sybelio.Windows;

namespace Connecter.ViewModels
{
    internal class GallerySelectionViewModel
    {
		private readonly Gallery.ItemsSelection mItemsSelection;
		/// <summary>
		/// While active, OnSelectedItemsCollectionChangedEventHandler returns at once, so changes
		/// this class makes itself are not forwarded to mItemsSelection a second time.
		/// </summary>
		private readonly EventCascadeGuard mSelectedItemsChangedEventHandlerGuard;
		/// <summary>
		/// Set only by ResetSelection and cleared by any collection change that reaches the
		/// handler.
		/// </summary>
		private bool mIsItemsSelectionRestoreEnabled;

		public ObservableCollectionEx<IGalleryItemViewModel> SelectedItems { get; private set; }

		/// <summary>Initializes a new instance of the <see cref="GallerySelectionViewModel"/> class.</summary>
        public GallerySelectionViewModel(Gallery.ItemsSelection itemsSelection)
        {
	        mItemsSelection = itemsSelection;
	        SelectedItems = new ObservableCollectionEx<IGalleryItemViewModel>();
			SelectedItems.CollectionChanged += OnSelectedItemsCollectionChangedEventHandler;
	        mSelectedItemsChangedEventHandlerGuard = new EventCascadeGuard();
        }

		/// <summary>
		/// The last selected entry is reported only when more than one view model is selected; with
		/// exactly one, lastSelectedItem stays null. It holds the Item of an item view model or the
		/// Title of a stack.
		/// </summary>
		public ItemsSelectionState GetSelectionState()
		{
			if (SelectedItems.IsEmpty())
				return ItemsSelectionState.Empty;
			
			object lastSelectedItem = null;

			if (SelectedItems.Count > 1)
			{
				var lastSelected = SelectedItems.Last();
				if (lastSelected.ViewType == GalleryItemViewType.Item)
					lastSelectedItem = ( (GalleryItemViewModel) lastSelected ).Item;
				else lastSelectedItem = ( (GalleryItemsStackViewModel) lastSelected ).Title;
			}

			return new ItemsSelectionState( SelectedItems.OfType<GalleryItemViewModel>().Select(vm => vm.Item).ToImmutableArray(), SelectedItems.OfType<GalleryItemsStackViewModel>().Select(vm => vm.Title).ToImmutableArray(), lastSelectedItem );
		}

		public IEnumerable<IBaseItem> GetSelectedItems()
		{
			return SelectedItems.Cast<GalleryItemViewModelBase>().SelectMany(vm => vm.GetSupplyResults()).Select(r => r.Result).ToArray();
		}

		public void SetSelection( IGalleryItemViewModel vm )
		{
			SetSelection( new[] {(GalleryItemViewModelBase) vm} );
		}

		/// <summary>
		/// vms is enumerated several times, both inside and after the guard, so a lazily built
		/// sequence would be evaluated again on each pass.
		/// </summary>
		public void SetSelection( IEnumerable<IGalleryItemViewModel> vms )
        {
	        mSelectedItemsChangedEventHandlerGuard.ActivateFor( () =>
	        {
				// The copy is taken before Clear so the old view models can still have IsSelected
				// reset.
				var selectedItems = SelectedItems.ToArray();
		        SelectedItems.Clear();
		        foreach ( var item in selectedItems )
		        {
			        item.IsSelected = false;
		        }

		        foreach ( var vm in vms )
				{
					SelectViewModelNonGuarded( vm );
		        }

				// IsLastSelected is only set for multi-selections, which matches GetSelectionState
				// reporting a last item only when more than one is selected.
				if(vms.Count() > 1)
					vms.Last().IsLastSelected = true;
	        } );

			// The model is updated here directly, since the guard kept the handler from forwarding
			// the collection changes.
			if ( vms.IsEmpty() )
			{
				mItemsSelection.Clear();
				return;
			}

			var selection = new ItemsSelectionSnapshot( vms.Cast<GalleryItemViewModelBase>().Select(vm=>vm.SupplyElement).ToArray(),vms.OfType<GalleryItemViewModel>().Select( vm => vm.SupplyResult ).ToArray(),vms.OfType<GalleryItemsStackViewModel>().Select(s=>s.Stack).ToArray() );

			mItemsSelection.ChangeSelectionTo( selection );
        }

		/// <summary>
		/// Activates the guard without releasing it; it is only released when the final callback
		/// runs. lastSelected is captured so the callbacks can move the last-selected marker
		/// between view models.
		/// </summary>
		public IGalleryViewModelDefferedSelection StartDifferedSelection()
		{
			mSelectedItemsChangedEventHandlerGuard.Activate();
			var lastSelected = SelectedItems.FirstOrDefault(s => s.IsLastSelected);

			return new GalleryViewModelDefferedSelection( (differedSelection, vm) =>
			{
				if ( lastSelected != null )
					lastSelected.IsLastSelected = false;

				SelectViewModelNonGuarded( vm );

				// Only a deferred selection with two or more added items gets a last-selected
				// marker, and it goes to the most recently added one.
				if ( differedSelection.AddedItems.Count > 1 )
				{
					lastSelected = vm;
					vm.IsLastSelected = true;
				}
			}, ( differedSelection, vm ) =>
			{
				// When the marked view model is removed, the marker moves to the last added item,
				// or otherwise to the last remaining selected view model that is not vm.
				if ( vm.IsLastSelected )
				{
					vm.IsLastSelected = false;
					lastSelected = differedSelection.AddedItems.LastOrDefault();
					if ( lastSelected != null )
						lastSelected.IsLastSelected = true;
				}

				if ( lastSelected == null )
				{
					lastSelected = SelectedItems.LastOrDefault( i => i != vm );
					if ( lastSelected != null )
						lastSelected.IsLastSelected = true;
				}

				DeselectViewModelNonGuarded( vm );
			}, selectionData =>
			{
				// Additions are applied to the model before removals, and the guard is released
				// only after both.
				var added = ExtractSelection( selectionData.AddedItems.Cast<GalleryItemViewModelBase>() );
				var removed = ExtractSelection( selectionData.RemovedItems.Cast<GalleryItemViewModelBase>() );

				mItemsSelection.AddToSelection( added );
				mItemsSelection.RemoveFromSelection( removed );
				mSelectedItemsChangedEventHandlerGuard.Deactivate();
			} );
		}

		public void RestoreSelectedItems( IEnumerable<GalleryItemViewModel> vms )
		{
			// Skipped once any outside change has reached the handler since the last
			// ResetSelection.
			if ( !mIsItemsSelectionRestoreEnabled )
				return;

			SelectViewModels( vms );

			mItemsSelection.AddItemsToSelection( vms.Select( v => v.SupplyResult ) );
		}

		public void RestoreSelectedStacks( IEnumerable<GalleryItemsStackViewModel> vms )
		{
			if ( !mIsItemsSelectionRestoreEnabled )
				return;

			SelectViewModels( vms );

			mItemsSelection.AddStacksToSelection( vms.Select( v => v.Stack ) );
		}

		public void RemoveItemsFromSelection( IEnumerable<IGalleryItemViewModel> vms )
        {
	        mSelectedItemsChangedEventHandlerGuard.ActivateFor( () =>
	        {
		        // The snapshot is taken before the view models leave SelectedItems. Each empty
		        // part is skipped rather than sent to the model.
		        var selection = ExtractSelection( vms.Cast<GalleryItemViewModelBase>() );

		        SelectedItems.RemoveRange( vms );

				if ( selection.SelectedItems.Any() )
					mItemsSelection.RemoveItemsFromSelection( selection.SelectedItems );

				if ( selection.SelectedStacks.Any() )
					mItemsSelection.RemoveStacksFromSelection( selection.SelectedStacks );

				foreach ( var vm in vms )
					vm.IsSelected = false;
			} );
        }

        /// <summary>
        /// refreshAction may rebuild or reorder the collection; the selected view models are taken
        /// out and put back under the guard, so mItemsSelection is never told about the temporary
        /// clear.
        /// </summary>
        public void PreserveSelection(Action refreshAction)
        {
	        mSelectedItemsChangedEventHandlerGuard.ActivateFor( () =>
	        {
		        if ( SelectedItems.Count == 0 )
		        {
			        refreshAction.Invoke();
			        return;
		        }

		        var selectedItems = SelectedItems.ToList();
		        SelectedItems.Clear();
		        refreshAction.Invoke();
		        SelectedItems.AddRange( selectedItems );
	        } );
        }

        public void ResetSelection()
        {
	        mSelectedItemsChangedEventHandlerGuard.ActivateFor( () =>
	        {
		        SelectedItems.Clear();
		        mItemsSelection.Reset();
	        } );
	        // Set after the guarded reset, so restore calls are accepted until the next outside
	        // collection change.
	        mIsItemsSelectionRestoreEnabled = true;
        }

		#region Implementation
		[Conditional("DEBUG")]
		private void AssertSelectionIsInSync()
		{
		}

		private void SelectViewModels(IEnumerable<IGalleryItemViewModel> vms)
		{
			mSelectedItemsChangedEventHandlerGuard.ActivateFor( () =>
			{
				foreach ( var vm in vms )
				{
					SelectViewModelNonGuarded( vm );
				}
			} );
		}

		/// <summary>
		/// Adds vm at most once, and writes IsSelected only when it is still false, so calling it
		/// again for the same view model changes nothing.
		/// </summary>
		private void SelectViewModelNonGuarded( IGalleryItemViewModel vm )
		{
			if ( !SelectedItems.Contains( vm ) )
				SelectedItems.Add( vm );

			if(!vm.IsSelected)
				vm.IsSelected = true;
		}

		private void DeselectViewModelNonGuarded( IGalleryItemViewModel vm )
		{
			SelectedItems.Remove( vm );

			if ( vm.IsSelected )
				vm.IsSelected = false;
		}

		/// <summary>
		/// Any view model whose ViewType is not Item is treated as a stack. supplyElements keeps
		/// the input order across both kinds; for [item A, stack S, item B] it gives items [A, B],
		/// stacks [S] and elements [A, S, B].
		/// </summary>
		private ItemsSelectionSnapshot ExtractSelection( IEnumerable<IGalleryItemViewModel> vms )
		{
			var stacks = new List<ItemsStack>();
			var items = new List<ItemSupplyResult>();
			var supplyElements = new List<IItemsSupplyElement>();

			foreach ( var vm in vms )
				if ( vm.ViewType == GalleryItemViewType.Item )
				{
					var item = ( (GalleryItemViewModel) vm ).SupplyResult;
					items.Add( item );
					supplyElements.Add( item );
				}
				else
				{
					var s = ( (GalleryItemsStackViewModel) vm ).Stack;
					stacks.Add( s );
					supplyElements.Add( s );
				}

			return new ItemsSelectionSnapshot( supplyElements, items, stacks );
		}

		private void OnSelectedItemsCollectionChangedEventHandler( object sender, NotifyCollectionChangedEventArgs e )
		{
			if ( mSelectedItemsChangedEventHandlerGuard.IsActive )
				return;

			mIsItemsSelectionRestoreEnabled = false;

			if ( e.Action == NotifyCollectionChangedAction.Add )
			{
				var selection = ExtractSelection( e.GetAddedItems<GalleryItemViewModelBase>() );
				mItemsSelection.AddToSelection( selection );
			}
			else if ( e.Action == NotifyCollectionChangedAction.Remove )
			{
				var selection = ExtractSelection( e.GetRemovedItems<GalleryItemViewModelBase>() );
				mItemsSelection.RemoveFromSelection( selection );
			}
			else if ( e.Action == NotifyCollectionChangedAction.Replace ) // Unselect all except new one
			{
				// With several items selected in the model, the whole model selection is rebuilt
				// from the current contents of SelectedItems. Otherwise, the single added view
				// model becomes the only selection, or the selection is cleared when nothing was
				// added.
				if ( mItemsSelection.SelectedItemsCount > 1 )
				{
					var selection = ExtractSelection( SelectedItems.Cast<GalleryItemViewModelBase>() );
					mItemsSelection.ChangeSelectionTo( selection );
				}
				else
				{
					var addedItem = e.GetAddedItems<GalleryItemViewModelBase>().SingleOrDefault();
					if ( addedItem != null ) // User selects single item
					{
						if ( addedItem.ViewType == GalleryItemViewType.Item )
							mItemsSelection.ChangeSelectionToSignleItem( ( (GalleryItemViewModel) addedItem ).SupplyResult );
						else
							mItemsSelection.ChangeSelectionToSignleStack( ( (GalleryItemsStackViewModel) addedItem ).Stack );
					}
					else // user clears selection
						mItemsSelection.Clear();
				}
			}
			else if ( e.Action == NotifyCollectionChangedAction.Reset ) // Clear all content
			{
				// A reset carries no item lists, so the model is rebuilt from what SelectedItems
				// holds afterwards, and is cleared when that holds neither items nor stacks.
				var selection = ExtractSelection( SelectedItems.Cast<GalleryItemViewModelBase>() );

				if ( selection.SelectedItems.Count() == 0 && selection.SelectedStacks.Count() == 0 )
					mItemsSelection.Clear();
				else mItemsSelection.ChangeSelectionTo( selection );
			}
		}


		#endregion

    }
}
