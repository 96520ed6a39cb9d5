/*
 * Holds a tag's Guid, name, ordering priority, tagged item Guids and parent as read-only values,
 * so a deleted tag can be rebuilt later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Tags.ApplicationServices
{
	internal class TagData
	{
		public static TagData ForTag(ITag tag)
		{
			// Parents are snapshotted recursively up to the root, and ToArray copies the item
			// Guids at capture time.
			return new TagData(
				tag.Guid,
				tag.Name,
				tag.OrderingPriority,
				tag.HasParent() ? TagData.ForTag(tag.Parent) : null,
				tag.GetTaggedItems().Select(i => i.Guid).ToArray());
		}

		public string Name { get; private set; }
		public Guid Guid { get; private set; }
		public double OrderingPriority { get; private set; }
		public TagData Parent { get; private set; }
		public IEnumerable<Guid> ItemGuids { get; private set; }

		public TagData(Guid guid, string name, double orderingPriority, TagData parent, IEnumerable<Guid> itemGuids)
		{
			this.Guid = guid;
			this.Name = name;
			this.OrderingPriority = orderingPriority;
			this.Parent = parent;
			this.ItemGuids = itemGuids;
		}
	}
}
