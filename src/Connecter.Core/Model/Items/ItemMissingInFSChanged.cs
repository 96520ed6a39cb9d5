/*
 * Domain event carrying only the item whose missing-in-file-system state changed.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public sealed class ItemMissingInFSChanged : IDomainEvent
	{
		public IBaseItem Item { get; private set; }
		public ItemMissingInFSChanged(IBaseItem item)
		{
			Item = item;
		}
	}
}
