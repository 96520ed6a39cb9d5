/*
 * Base class for context-menu commands shown with an icon and a status. Like the non-visual base,
 * it fixes shortcut configurations at construction. Unlike it, ID defaults to null, ordering
 * priority is abstract, and subclasses implement Execute directly with no OnExecute hook.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Connecter.Model.Items
{
	public abstract class ItemsContextMenuVisualCommandBase : IItemsContextMenuVisualCommand
	{
		protected ItemsContextMenuVisualCommandBase()
		{
			ShortcutConfigurations = Enumerable.Empty<ItemsContextMenuCommandShortcutConfiguration>();
		}

		protected ItemsContextMenuVisualCommandBase(params Connecter.KeyCombination[] shortcuts)
		{
			// Each plain key combination gets Normal handling and is copied into a new array.
			ShortcutConfigurations = shortcuts.Select(s => new ItemsContextMenuCommandShortcutConfiguration(s, ItemsContextMenuCommandShortcutHandling.Normal)).ToArray();
		}

		protected ItemsContextMenuVisualCommandBase(params ItemsContextMenuCommandShortcutConfiguration[] shortcutConfigurations)
		{
			// The passed array is kept as is.
			ShortcutConfigurations = shortcutConfigurations;
		}
		
		/// <summary>
		/// Returns null unless a subclass overrides it, whereas the non-visual base uses the type
		/// name.
		/// </summary>
		public virtual string ID
		{
			get { return null; }
		}

		public abstract string IconResourceName { get; }

		public abstract double OrderingPriority { get; }

		public abstract ItemsContextMenuVisualCommandStatus GetStatus(ItemsContextMenuCommandContext ctx);

		public abstract void Execute(ItemsContextMenuCommandContext ctx);
		
		public IEnumerable<ItemsContextMenuCommandShortcutConfiguration> ShortcutConfigurations { get; private set; }

		public virtual Connecter.Priority MouseDoubleClickPriority
		{
			get { return Connecter.Priority.None; }
		}
	}
}
