/*
 * Shared MEF-exported descriptor that handles only the Tags supply type. Each Create call builds a
 * supply action from the tags currently selected in the given state, and IsActionCachable reports
 * false for these actions.
 */
using System.ComponentModel.Composition;
using Connecter.Model.Items;

namespace Connecter.Model
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IItemsSupplyActionDescriptor))]
	internal class ItemsFromTagsSupplyActionDescriptor : IItemsSupplyActionDescriptor
	{
		private readonly IItemTypeSystem mTypeSystem;
		private readonly ISettingsManager mSettingsManager;

		[ImportingConstructor]
		public ItemsFromTagsSupplyActionDescriptor(IItemTypeSystem typeSystem, ISettingsManager settingsManager)
		{
			mTypeSystem = typeSystem;
			mSettingsManager = settingsManager;
		}

		public bool CanCreateAction(ItemsSupplyType supplyType)
		{
			return supplyType == ItemsSupplyType.Tags;
		}

		public IItemsSupplyAction Create(ICurrentStateService state)
		{
			return new ItemsFromTagsSupplyAction(mTypeSystem, mSettingsManager, state.TagsSelection.SelectedTags, state);
		}

		public bool IsActionCachable => false;
	}
}
