/*
 * Domain event for a tag applied to items, with the TagItemsPair data passed in as untagged items,
 * all stored as given.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
	public sealed class ItemsTagged : IDomainEvent
	{
		public ITag Tag { get; private set; }
		public IEnumerable<IBaseItem> Items { get; private set; }
		public IEnumerable<TagItemsPair> UntaggedItemsData { get; private set; }

		/// <summary>
		/// Wraps the single item in a one-element array and delegates to the sequence constructor.
		/// </summary>
		public ItemsTagged(IBaseItem item, ITag tag, IEnumerable<TagItemsPair> untaggedItemsData)
			: this(new IBaseItem[] { item }, tag, untaggedItemsData)
		{

		}

		public ItemsTagged(IEnumerable<IBaseItem> item, ITag tag, IEnumerable<TagItemsPair> untaggedItemsData)
		{
			Items = item;
			Tag = tag;
			UntaggedItemsData = untaggedItemsData;
		}
	}
}
