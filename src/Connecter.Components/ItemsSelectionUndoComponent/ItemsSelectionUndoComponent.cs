/*
 * Keeps an undo history of the items view's selection and restores the latest entry on
 * Ctrl+Shift+Z. Initialize subscribes to the view's SelectionChanging and SupplyStarted events and
 * registers the key handler. Each SelectionChanging pushes the snapshot carried by its event args,
 * and a new supply clears the stack. The push runs through Guard on the same guard object that
 * ActivateFor wraps around RestoreSelection, which ties the recording to the restoring.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Model;
using Connecter.UI;

namespace Connecter.Components.ItemsSelectionUndoComponent
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IApplicationComponent))]
	internal class ItemsSelectionUndoComponent : ApplicationComponentBase
	{
		private readonly IItemsView mItemsView;
		private readonly IKeyboardService mKeyboardService;

		private readonly EventCascadeGuard mItemsSelectionChangedGuard;

		/// <summary>
		/// The newest snapshot is on top, so each pop yields the selection as it was before the
		/// latest recorded change.
		/// </summary>
		private readonly Stack<ItemsSelectionSnapshot> mUndoItemsSelectionHistory;

		[ImportingConstructor]
		public ItemsSelectionUndoComponent(IItemsView itemsView, IKeyboardService keyboardService)
		{
			mItemsView = itemsView;
			mKeyboardService = keyboardService;
			mItemsSelectionChangedGuard = new EventCascadeGuard();
			mUndoItemsSelectionHistory = new Stack<ItemsSelectionSnapshot>();
		}

		public override AppComponentInitResult Initialize()
		{
			mItemsView.SupplyStarted += OnItemsViewSupplyStartedEventHandler;
			mItemsView.SelectionChanging += OnItemsViewSelectionChangingEventHandler;
			mKeyboardService.RegisterHandler(
				Key.Z, ModifierKeys.Control | ModifierKeys.Shift, OnUndoItemsSelectionKeyCombinationHandler);

			return AppComponentInitResult.Keep;
		}

		private void ClearHistory()
		{
			mUndoItemsSelectionHistory.Clear();
		}

		private void UndoSelection()
		{
			// Undo with an empty history does nothing.
			if (mUndoItemsSelectionHistory.IsEmpty())
			{
				return;
			}

			var snapshot = mUndoItemsSelectionHistory.Pop();
			mItemsSelectionChangedGuard.ActivateFor(() => mItemsView.RestoreSelection(snapshot));
		}

		private void OnUndoItemsSelectionKeyCombinationHandler()
		{
			UndoSelection();
		}

		private void OnItemsViewSupplyStartedEventHandler(object sender, EventArgs e)
		{
			ClearHistory();
		}

		private void OnItemsViewSelectionChangingEventHandler(object sender, ItemsSelectionChangingEventArgs e)
		{
			mItemsSelectionChangedGuard.Guard(
				() =>
				{
					// Snapshots with no selected items and no selected stacks are skipped, so undo
					// cannot return to an empty selection.
					if (e.SelectionSnapshot.SelectedItems.IsNotEmpty() || e.SelectionSnapshot.SelectedStacks.IsNotEmpty())
					{
						mUndoItemsSelectionHistory.Push(e.SelectionSnapshot);
					}
				});
		}
	}
}
