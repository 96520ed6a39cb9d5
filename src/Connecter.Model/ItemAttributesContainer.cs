/*
 * Keeps an in-memory index of item attributes grouped by file path, shared as a single MEF export.
 * LoadAttributes replaces the whole index, and three message-bus handlers registered in the
 * constructor keep it in step with workspace adds, deletes and path changes. Writers build a new
 * immutable dictionary under the lock and publish it with one assignment, so lookups read
 * whichever snapshot is current without locking. The per-path lists inside it are ordinary mutable
 * lists, changed in place by the handlers and by UpdateItems.
 */
namespace Connecter.Model
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Collections.Immutable;
	using System.ComponentModel.Composition;
	using Connecter.Model.BusinessObjects;
	using Connecter.DataAccess;
	using Connecter.IO;

	[Export(typeof (IItemAttributesContainer))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class ItemAttributesContainer : IItemAttributesContainer
	{
		private readonly object mLock = new object();
		/// <summary>
		/// Maps a file path to every attribute stored for it; each writer swaps in a whole new
		/// dictionary, but the lists it holds are shared between snapshots.
		/// </summary>
		private ImmutableDictionary<FilePath, List<ItemAttribute>> mAttributes;

		public bool HasAttributes => this.mAttributes.Any();

		public ItemAttributesContainer()
		{
			this.mAttributes = ImmutableDictionary<FilePath, List<ItemAttribute>>.Empty;

			MessageBus.RegisterEventHandler<ItemAttributeFullPathChangedEvent>(OnItemAttributesPathChangedEventHandler);
			MessageBus.RegisterEventHandler<ItemAttributesAddedToWorkspaceEvent>(OnItemAttributesAddedToWorkspaceEventHandler);
			MessageBus.RegisterEventHandler<ItemAttributesDeletedFromWorkspaceEvent>(OnItemAttributesDeletedFromWorkspaceEventHandler);
		}

		public void LoadAttributes(IEnumerable<ItemAttribute> itemAttributes)
		{
			lock (mLock)
			{
				// Replaces any previously loaded or event-added attributes rather than merging
				// with them.
				this.mAttributes = itemAttributes.ToImmutableDictionaryOfList(it => it.GetFilePath());
			}
		}

		public void UpdateItems(IEnumerable<IBaseItem> items)
		{
			var builder = this.mAttributes;

			foreach (BaseItem item in items)
			{
				List<ItemAttribute> itemAttributes = null;
				// Items whose path has no attributes are skipped; matching lists are updated in
				// place, so no new dictionary is published.
				if(builder.TryGetValue(item.FilePath, out itemAttributes))
				{
					itemAttributes.UpdateItem(item);
				}
			}
		}

		public ItemAttribute GetAttributeFor(FilePath filePath, int attributeKey)
		{
			List<ItemAttribute> list;
			// Returns the first attribute with that key, or null when the path is unknown or
			// nothing matches.
			return this.mAttributes.TryGetValue(filePath, out list) ? list.FirstOrDefault(a => a.Attribute == attributeKey) : null;
		}

		public IEnumerable<ItemAttribute> GetAttributesFor(FilePath filePath, int attributeKey)
		{
			List<ItemAttribute> list;
			return this.mAttributes.TryGetValue(filePath, out list) ? list.Where(a => a.Attribute == attributeKey).ToArray() : Enumerable.Empty<ItemAttribute>();
		}

		private void OnItemAttributesPathChangedEventHandler(ItemAttributeFullPathChangedEvent evnt)
		{
			lock (mLock)
			{
				var builder = this.mAttributes;

				// Drops the whole entry for each old path before re-adding, so only the attributes
				// carried in the changes reappear, each under the path its attribute now reports.
				builder = builder.RemoveRange(evnt.Changes.Select(c => c.OldPath));

				foreach (ItemAttributePathChange pathChange in evnt.Changes)
				{
					var attribute = pathChange.Attribute;
					var attributeFilePath = attribute.GetFilePath();

					List<ItemAttribute> item = null;
					if (!builder.TryGetValue(attributeFilePath, out item))
					{
						item = new List<ItemAttribute>();
						builder = builder.Add(attributeFilePath, item);
					}
					item.Add(attribute);
				}

				this.mAttributes = builder;
			}
		}

		private void OnItemAttributesAddedToWorkspaceEventHandler(ItemAttributesAddedToWorkspaceEvent evnt)
		{
			lock (mLock)
			{
				var builder = this.mAttributes;

				foreach (ItemAttribute attribute in evnt.Attributes)
				{
					var attributeFilePath = attribute.GetFilePath();
					List<ItemAttribute> item = null;
					if (!builder.TryGetValue(attributeFilePath, out item))
					{
						item = new List<ItemAttribute>();
						builder = builder.Add(attributeFilePath, item);
					}
					item.Add(attribute);
				}

				this.mAttributes = builder;
			}
		}

		private void OnItemAttributesDeletedFromWorkspaceEventHandler(ItemAttributesDeletedFromWorkspaceEvent evnt)
		{
			lock (mLock)
			{
				var builder = this.mAttributes;

				var fileAttributesWithoutItems = new List<FilePath>();

				foreach (ItemAttribute attribute in evnt.Attributes)
				{
					var attributeFilePath = attribute.GetFilePath();

					List<ItemAttribute> itemAttributes = null;
					if (builder.TryGetValue(attributeFilePath, out itemAttributes))
					{
						// An attribute with a positive ID is matched by ID; with ID 0, for
						// example, it is matched by its key and value instead. Only the first
						// match is removed.
						var itemAttr = itemAttributes.FirstOrDefault(a => attribute.ID > 0 ? attribute.ID == a.ID : attribute.Attribute == a.Attribute && attribute.Value == a.Value);
						if (itemAttr != null)
						{
							itemAttributes.Remove(itemAttr);
							if (itemAttributes.Count == 0)
								fileAttributesWithoutItems.Add(attributeFilePath);
						}
					}
				}

				// Paths whose lists became empty are removed, so HasAttributes and lookups never
				// see an empty entry.
				this.mAttributes = builder.RemoveRange(fileAttributesWithoutItems);
			}
		}
	}
}
