/*
 * Shared item-collections provider for both contracts. It adds no members, so every call gets the
 * base class's empty results and ignored writes.
 */
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using System.ComponentModel.Composition;

namespace Connecter.Personal.DataAccess
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IReadOnlyItemsCollectionsDataProvider))]
	[Export(typeof(IItemsCollectionsDataProvider))]
	class ItemCollectionsDataProvider : DummyDataProviderBase<ItemCollectionEntity>,
		IItemsCollectionsDataProvider
	{}
}
