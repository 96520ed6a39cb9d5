/*
 * Abstract internal implementation of IItemsContextMenuCommand whose members give fixed results:
 * null for ID, shortcuts and status, zero ordering priority, OpenAsset as the command type and
 * Priority.None for double-click, while Execute does nothing.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Connecter.Model;
using Connecter.UI;

namespace Connecter.Model.Items
{
	abstract internal class IItemsCommandContract : IItemsContextMenuCommand
	{
		public string ID
		{
			get { return null; }
		}

		public double OrderingPriority
		{
			get { return 0; }
		}

		public ItemsContextMenuCommandType CommandType
		{
			get { return ItemsContextMenuCommandType.OpenAsset; }
		}

		public IEnumerable<ItemsContextMenuCommandShortcutConfiguration> ShortcutConfigurations
		{
			get { return null; }
		}

		/// <summary>
		/// Only this member is virtual, so a subclass can override the double-click priority but
		/// can replace the others only by hiding them with new.
		/// </summary>
		public virtual Connecter.Priority MouseDoubleClickPriority
		{
			get { return Connecter.Priority.None; }
		}

		public CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			return null;
		}

		public void Execute(ItemsContextMenuCommandContext ctx)
		{
		}
	}
}
