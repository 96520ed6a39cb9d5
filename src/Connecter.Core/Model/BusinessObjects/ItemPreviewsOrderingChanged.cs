/*
 * Domain event carrying an item and a sequence of its previews. Both are set only in the
 * constructor, and the sequence is kept as passed.
 */
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
	public class ItemPreviewsOrderingChanged : IDomainEvent
	{
		public IBaseItem Item { get; private set; }
		public IEnumerable<IItemPreview> Previews { get; private set; }
		public ItemPreviewsOrderingChanged(IBaseItem item, IEnumerable<IItemPreview> previews)
		{
			Item = item;
			Previews = previews;
		}
	}
}
