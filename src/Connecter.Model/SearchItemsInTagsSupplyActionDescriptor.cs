/*
 * Shared MEF-exported factory that builds SearchItemsInTagsSupplyAction for the two tag-search
 * supply types. It picks the tag set and the intersection flag from the current state.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Model
{
	[Export(typeof(IItemsSupplyActionDescriptor))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class SearchItemsInTagsSupplyActionDescriptor : IItemsSupplyActionDescriptor
	{
		private readonly IItemTypeSystem mTypeSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly IRootTagsContainer mRootTagsContainer;
		private readonly IImageFilesManager mImageFilesManager;

		public bool IsActionCachable
		{
			// Each request builds a new action, because a tag search depends on the live state.
			get { return false; }
		}

		[ImportingConstructor]
		public SearchItemsInTagsSupplyActionDescriptor(IItemTypeSystem typeSystem, ISettingsManager settingsManager, IRootTagsContainer rootTagsContainer, IImageFilesManager imageFilesManager)
		{
			mTypeSystem = typeSystem;
			mSettingsManager = settingsManager;
			mRootTagsContainer = rootTagsContainer;
			mImageFilesManager = imageFilesManager;
		}

		public bool CanCreateAction(ItemsSupplyType supplyType)
		{
			return supplyType == ItemsSupplyType.SearchInTags || supplyType == ItemsSupplyType.SearchInSelectedTags;
		}

		public IItemsSupplyAction Create(ICurrentStateService state)
		{
			// SearchInAllTags mode takes all root tags, and any other mode takes the selected
			// tags. ToArray snapshots the set at creation time.
			var tags = state.ItemsMode == ItemsSupplyMode.SearchInAllTags ? mRootTagsContainer.ToArray() : state.TagsSelection.SelectedTags.ToArray();
			// The intersection flag is true only in InSelectedTagsIntersection mode, so a plain
			// selected-tags search matches any of the tags.
			return new SearchItemsInTagsSupplyAction(mTypeSystem, mSettingsManager, mImageFilesManager, tags, state.ItemsSearchString, state.ItemsSearchOptions, state.ItemsMode == ItemsSupplyMode.InSelectedTagsIntersection);
		}
	}
}
