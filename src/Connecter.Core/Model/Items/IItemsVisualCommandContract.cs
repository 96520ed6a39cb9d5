/*
 * Abstract internal implementation of IItemsContextMenuVisualCommand with fixed results: null for
 * ID, icon name, shortcuts and status, zero ordering priority and Priority.None for double-click,
 * while Execute does nothing.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Connecter.Model.Items
{
	abstract internal class IItemsVisualCommandContract : IItemsContextMenuVisualCommand
	{
		public string ID
		{
			get { return null; }
		}

		public string IconResourceName
		{
			get { return null; }
		}

		public double OrderingPriority
		{
			get { return 0; }
		}

		/// <summary>
		/// The only virtual member here, so a subclass can override just this priority.
		/// </summary>
		public virtual Connecter.Priority MouseDoubleClickPriority
		{
			get { return Connecter.Priority.None; }
		}

		public IEnumerable<ItemsContextMenuCommandShortcutConfiguration> ShortcutConfigurations
		{
			get { return null; }
		}

		public ItemsContextMenuVisualCommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
		{
			return null;
		}

		public void Execute(ItemsContextMenuCommandContext ctx)
		{
		}
	}
}
