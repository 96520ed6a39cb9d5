/*
 * Domain event carrying an item, an item ID and a catalogued flag. The ID is passed separately and
 * is not checked against the item.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public sealed class ItemIsCataloguedChanged : IDomainEvent
	{
		public long ItemID { get; private set; }
		public bool IsCatalogued { get; private set; }
		public IBaseItem Item { get; private set; }
		public ItemIsCataloguedChanged(IBaseItem item, long itemID, bool isCatalogued)
		{
			Item = item;
			ItemID = itemID;
			IsCatalogued = isCatalogued;
		}
	}
}
