/*
 * Base for tooltips tied to the most recently selected item that a subclass accepts through
 * TargetsItem. Start subscribes to selection changes and two mediator messages, and OnStop removes
 * the same three. On a selection change the chosen item is handed to SetIsVisibleWithDelay, and
 * CurrentItem is assigned only when that delayed callback runs. CanShow polls other handlers with
 * CanShowItemTooltipMessage, and visibility changes are forwarded as Show or Close messages.
 */
using System.Linq;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Tooltips;

namespace Connecter.ViewModels.Tooltips {
	internal abstract class ItemSelectionTooltipBase : TooltipBase {
		private readonly ICurrentStateService mStateService;
		private readonly IMessageMediator mMessageMediator;

		public IBaseItem CurrentItem { get; private set; }
		
		protected abstract TooltipData TooltipData { get; }
		protected abstract bool TargetsItem(IBaseItem item);
		
		public ItemSelectionTooltipBase(ICurrentStateService sateService, IMessageMediator messageMediator) {
			mStateService = sateService;
			mMessageMediator = messageMediator;
		}
		
		public override void Start() {
			mStateService.ItemsSelection.ItemsSelectionChanged += OnItemsSelectionChangedEventHandler;
			mMessageMediator.RegisterHandler<ItemTooltipClosedMessage>(OnItemTooltipClosedMessageHandler);
			mMessageMediator.RegisterHandler("ItemsSupplyStartedMessage", OnSupplyStartedMessageHandler);
		}

		protected override bool CanShow() {
			if (CurrentItem != null) {
				var message = new CanShowItemTooltipMessage(CurrentItem);
				mMessageMediator.SendMessage(message);
				
				// CanShow stays false unless a handler set it before SendMessage returned.
				return message.CanShow;
			}

			return false;
		}

		protected override void OnStop() {
			Hide();
			CurrentItem = null;
			
			mStateService.ItemsSelection.ItemsSelectionChanged -= OnItemsSelectionChangedEventHandler;
			mMessageMediator.UnregisterHandler<ItemTooltipClosedMessage>(OnItemTooltipClosedMessageHandler);
			mMessageMediator.UnregisterHandler("ItemsSupplyStartedMessage", OnSupplyStartedMessageHandler);
		}

		protected override void OnIsVisibleChanged() {
			if (!IsVisible) {
				mMessageMediator.SendMessageAsync(new CloseItemTooltipMessage());
			} else {
				if (CurrentItem != null) {
					// With no current item nothing is sent, so a tooltip becoming visible without
					// an item stays silent.
					mMessageMediator.SendMessageAsync(new ShowItemTooltipMessage(CurrentItem, TooltipData));
				}
			}
		}

		private void OnSupplyStartedMessageHandler() {
		    this.CancelSetVisibility();			
            CurrentItem = null;
            this.Hide();
		}

		private void OnItemTooltipClosedMessageHandler(ItemTooltipClosedMessage message) {
			// Closings of other items are ignored; only the current item's closing stops this
			// tooltip.
			if (message.Item.Equals(CurrentItem)) {
				Stop();
			}
		}
		
		private void OnItemsSelectionChangedEventHandler(object sender, ItemsSelectionChangedEventArgs e) {
			// Drops any pending delayed show, so only the latest selection can set CurrentItem.
			CancelSetVisibility();

			var selectedItems = mStateService.ItemsSelection.SelectedItems;

			if (!selectedItems.Any()) {
				CurrentItem = null;
				Hide();
				return;
			}

			var isVisible = false;
			IBaseItem currentItem = null;
			// Scanning in reverse picks the last selected item that qualifies; with A then B both
			// targeted, B is chosen.
			foreach (var selectedItem in selectedItems.Reverse()) {
				if (TargetsItem(selectedItem.Result)) {
					currentItem = selectedItem.Result;
					isVisible = true;
					break;
				}
			}

			if (!isVisible) {
                CurrentItem = null;
                this.Hide();
			    return;
			}

		    // A hint shown on another item closes there, so it shows on the new one and its X ends it.
		    if (IsVisible && !Equals(currentItem, CurrentItem)) {
		        Hide();
		    }

		    // The callback runs later, so until then CurrentItem still holds the previous item.
		    SetIsVisibleWithDelay(() => {
		        CurrentItem = currentItem;
		        return isVisible;
		    });
		}
	}
}
