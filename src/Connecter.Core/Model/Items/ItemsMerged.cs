/*
 * Domain event naming the source and target items of a merge, both set once in the constructor.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public sealed class ItemsMerged : IDomainEvent
	{
		public IBaseItem SourceItem { get; private set; }
		public IBaseItem TargetItem { get; private set; }

		public ItemsMerged(IBaseItem sourceItem, IBaseItem targetItem)
		{
			SourceItem = sourceItem;
			TargetItem = targetItem;
		}
	}
}
