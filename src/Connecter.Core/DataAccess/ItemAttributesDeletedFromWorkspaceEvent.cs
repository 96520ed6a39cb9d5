/*
 * Domain event carrying the item attributes deleted from the workspace; it keeps the given
 * sequence itself, uncopied.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.DataAccess
{
	public class ItemAttributesDeletedFromWorkspaceEvent : IDomainEvent
	{
		public IEnumerable<ItemAttribute> Attributes { get; private set; }

		public ItemAttributesDeletedFromWorkspaceEvent(IEnumerable<ItemAttribute> attributes)
		{
			Attributes = attributes;
		}
	}
}
