using Connecter.Extensibility;
using Connecter.Input;
using Connecter.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Input;

namespace Connecter.Model.Components.ItemsSelectionUndoComponent
{
    /// <summary>
    ///   <para>Handles the undo selection feature.</para>
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)] // multiple model root instances allowed
    internal class ItemsSelectionUndoComponent : ApplicationComponentBase
    {
        private readonly IItemsView mItemsView;
        private readonly IKeyboardService mKeyboardService;
        private readonly EventCascadeGuard mItemsSelectionChangedGuard;

        /// <summary>
        /// Snapshots are pushed before each user selection change and popped on Ctrl+Shift+Z, so
        /// the newest snapshot is the selection just before the latest change.
        /// </summary>
        private readonly Stack<ItemsSelectionSnapshot> mUndoItemsSelectionHistory;


        // Constructor
        [ImportingConstructor]
        public ItemsSelectionUndoComponent(IItemsView itemsView, IKeyboardService keyboardService)
        {
            // Cache injected parameters
            this.mItemsView= itemsView;
            this.mKeyboardService= keyboardService;

            // Initialize the guard object that prevents undesired cascade events due to selection restore.
            this.mItemsSelectionChangedGuard= new EventCascadeGuard();
            this.mUndoItemsSelectionHistory= new Stack<ItemsSelectionSnapshot>();
        }


        // Methods

        public override AppComponentInitResult Initialize()
        {
            // Register a suply start event handler so that we can clear the undo history.
            this.mItemsView.SupplyStarted+=this.OnItemsViewSupplyStartedEventHandler;

            // Register a selection changing event handler so that we can save the current selection beforehand.
            this.mItemsView.SelectionChanging+=this.OnItemsViewSelectionChangingEventHandler;

            // Handle ctrl+shif+z
            this.mKeyboardService.RegisterHandler(Key.Z, ModifierKeys.Control | ModifierKeys.Shift, this.OnUndoItemsSelectionKeyCombinationHandler);

            return AppComponentInitResult.Success;
        }

        private void ClearHistory()
        {
            this.mUndoItemsSelectionHistory.Clear();
        }

        /// <summary>
        /// Does nothing when the history is empty; otherwise the popped snapshot is gone for good,
        /// so one key press undoes exactly one change.
        /// </summary>
        private void UndoSelection()
        {
            // Check whether we have anything to undo at all
            if(this.mUndoItemsSelectionHistory.IsEmpty())
            {
                return;
            }

            // Get the latest snapshot.
            var snapshot= this.mUndoItemsSelectionHistory.Pop();

            // Restore selection.
            this.mItemsSelectionChangedGuard.ActivateFor(()=>
                this.mItemsView.RestoreSelection(snapshot)
            );
        }

        
        // Event Handlers

        private void OnUndoItemsSelectionKeyCombinationHandler()
        {
            this.UndoSelection();
        }

        /// <summary>
        /// A new supply replaces the items, so older snapshots may point at items that are no
        /// longer shown and are dropped.
        /// </summary>
        private void OnItemsViewSupplyStartedEventHandler(object sender, EventArgs e)
        {
            this.ClearHistory();
        }

        private void OnItemsViewSelectionChangingEventHandler(object sender, ItemsSelectionChangingEventArgs e)
        {
            // Guard the selection change handler against cascade events.
            this.mItemsSelectionChangedGuard.Guard(()=>
            {
                // Only add if something is actually selected.
                if(e.SelectionSnapshot.SelectedItems.IsNotEmpty() || e.SelectionSnapshot.SelectedStacks.IsNotEmpty())
                {
                    this.mUndoItemsSelectionHistory.Push(e.SelectionSnapshot);
                }
            });
        }
    }
}
