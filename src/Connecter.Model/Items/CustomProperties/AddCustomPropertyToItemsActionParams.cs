/*
 * Holds the items, definition and value for the add action; a null value makes the action fall
 * back to the definition's default.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.CustomProperties
{
	internal class AddCustomPropertyToItemsActionParams
	{
		/// <summary>
		/// These properties are assigned only in the constructor.
		/// </summary>
		public IEnumerable<BaseItem> Items { get; private set; }
		public ICustomPropertyDefinition Definition { get; private set; }
		public object Value { get; private set; }

		public AddCustomPropertyToItemsActionParams( IEnumerable<BaseItem> items, ICustomPropertyDefinition definition, object value )
		{
			Items = items;
			Definition = definition;
			Value = value;
		}
	}
}
