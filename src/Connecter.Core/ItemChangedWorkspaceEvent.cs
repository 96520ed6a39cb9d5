/*
 * Records a change to one property of an item as a workspace event. It holds the item's GUID and
 * path, the property name, and the new and old values, all as strings. Public setters and a
 * parameterless constructor let the object be filled in after creation.
 */
using System;
using Connecter.Model.BusinessObjects;

namespace Connecter
{
	public sealed class ItemChangedWorkspaceEvent : IWorkspaceEvent
	{
		public string ItemGuid { get; set; }
		public string ItemFullPath { get; set; }
		public string PropertyName { get; set; }
		public string PropertyValue { get; set; }
		public string OldPropertyValue { get; set; }

		public ItemChangedWorkspaceEvent()
		{

		}

		public ItemChangedWorkspaceEvent(string itemGuid, string itemFullPath, string propertyName, string propertyValue, string oldPropertyValue)
		{
			ItemGuid = itemGuid;
			ItemFullPath = itemFullPath;
			PropertyName = propertyName;
			PropertyValue = propertyValue;
			OldPropertyValue = oldPropertyValue;
		}

		/// <summary>
		/// Converts the Guid with ToString() and delegates to the string constructor.
		/// </summary>
		public ItemChangedWorkspaceEvent(Guid itemGuid, string itemFullPath, string propertyName, string propertyValue, string oldPropertyValue)
			: this(itemGuid.ToString(), itemFullPath, propertyName, propertyValue, oldPropertyValue)
		{
			
		}
	}
}
