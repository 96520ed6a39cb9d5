/*
 * Base class for item context-menu commands. It fixes the shortcut list at construction and
 * supplies defaults for ID, ordering priority and double-click priority. Execute routes the call
 * to the subclass's OnExecute. Subclasses must supply CommandType, GetStatus and OnExecute.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace Connecter.Model.Items
{
	public abstract class ItemsContextMenuCommandBase : IItemsContextMenuCommand
	{

		protected ItemsContextMenuCommandBase()
		{
			ShortcutConfigurations = Enumerable.Empty<ItemsContextMenuCommandShortcutConfiguration>();
		}

		/// <summary>
		/// Each plain key combination becomes a configuration with Normal handling. ToArray builds
		/// a new array, so later writes to the passed array are not seen.
		/// </summary>
		protected ItemsContextMenuCommandBase(params Connecter.KeyCombination[] shortcuts)
		{
			ShortcutConfigurations = shortcuts.Select(s => new ItemsContextMenuCommandShortcutConfiguration(s, ItemsContextMenuCommandShortcutHandling.Normal)).ToArray();
		}

		/// <summary>
		/// Keeps the passed array itself, without copying it.
		/// </summary>
		protected ItemsContextMenuCommandBase(params ItemsContextMenuCommandShortcutConfiguration[] shortcuts)
		{
			ShortcutConfigurations = shortcuts;
		}

		/// <summary>
		/// Defaults to the runtime type's short name, so two subclasses with the same class name in
		/// different namespaces get the same ID.
		/// </summary>
		public virtual string ID
		{
			get { return this.GetType().Name; }
		}

		public virtual double OrderingPriority
		{
			get { return double.MaxValue; }
		}
		
		public abstract ItemsContextMenuCommandType CommandType { get; }

		public IEnumerable<ItemsContextMenuCommandShortcutConfiguration> ShortcutConfigurations
		{
			get; private set;
		}

		public virtual Connecter.Priority MouseDoubleClickPriority
		{
			get { return Connecter.Priority.None; }
		}
		
		public abstract CommandStatus GetStatus(ItemsContextMenuCommandContext ctx);

		/// <summary>
		/// Public entry point. It forwards the context unchanged to the subclass's OnExecute.
		/// </summary>
		public void Execute(ItemsContextMenuCommandContext ctx)
		{
			OnExecute(ctx);
		}

		protected abstract void OnExecute(ItemsContextMenuCommandContext ctx);
	}
}
