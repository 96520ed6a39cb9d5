/*
 * Domain event carrying the item attributes added to the workspace; it keeps the given sequence
 * itself, uncopied.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.DataAccess
{
	public class ItemAttributesAddedToWorkspaceEvent : IDomainEvent
	{
		public IEnumerable<ItemAttribute> Attributes { get; private set; }

		public ItemAttributesAddedToWorkspaceEvent (IEnumerable<ItemAttribute> attributes)
		{
			Attributes = attributes;
		}
	}
}
