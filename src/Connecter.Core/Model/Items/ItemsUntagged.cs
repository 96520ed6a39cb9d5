/*
 * Domain event listing items and tags, both fixed in the constructor. The single-item constructor
 * wraps the item in a one-element array.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
	public sealed class ItemsUntagged : IDomainEvent
	{
		public IEnumerable<IBaseItem> Items { get; private set; }
		public IEnumerable<ITag> Tags { get; private set; }

		public ItemsUntagged(IBaseItem item, IEnumerable<ITag> tags)
			: this(new IBaseItem[] { item }, tags)
		{

		}

		public ItemsUntagged(IEnumerable<IBaseItem> items, IEnumerable<ITag> tags)
		{
			Items = items;
			Tags = tags;
		}
	}
}
