/*
 * Shared MEF-exported factory that answers only the WebProduct supply type. It creates a
 * WebProductItemsSupplyAction for the web product selected in the current state.
 */
using System.ComponentModel.Composition;
using Connecter.Model.Items;

namespace Connecter.Model
{
	[Export(typeof(IItemsSupplyActionDescriptor))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class WebProductItemsSupplyActionDescriptor : IItemsSupplyActionDescriptor
	{
		private readonly IItemTypeSystem mTypeSystem;
		private readonly IItemsManager mItemsManager;
		private readonly ISettingsManager mSettingsManager;

		public bool IsActionCachable
		{
			// Actions are not cached, so each request gets a fresh action for the current
			// selection.
			get { return false; }
		}

		[ImportingConstructor]
		public WebProductItemsSupplyActionDescriptor(IItemTypeSystem typeSystem, IItemsManager itemsManager, ISettingsManager settingsManager)
		{
			mTypeSystem = typeSystem;
			mItemsManager = itemsManager;
			mSettingsManager = settingsManager;
		}

		public bool CanCreateAction(ItemsSupplyType supplyType)
		{
			return supplyType == ItemsSupplyType.WebProduct;
		}

		public IItemsSupplyAction Create(ICurrentStateService state)
		{
			// The selected web product is read at creation time, so a later change of selection
			// needs a new action.
			return new WebProductItemsSupplyAction(mTypeSystem, mItemsManager, mSettingsManager, state.SelectedWebProduct);
		}
	}
}
