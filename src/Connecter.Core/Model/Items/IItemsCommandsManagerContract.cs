/*
 * Gives an abstract implementation of IItemsContextMenuCommandsManager in which every member
 * ignores its arguments. The three collection properties return null, and every Execute overload
 * returns false. It holds no state, so its members can be called in any order.
 */
using System.Collections.Generic;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.Model.Items
{
	abstract internal class IItemsCommandsManagerContract : IItemsContextMenuCommandsManager
	{
		public IEnumerable<IItemsContextMenuCommandBase> AllCommands
		{
			get { return null; }
		}

		public IEnumerable<IItemsContextMenuVisualCommand> VisualCommands
		{
			get { return null; }
		}

		public IEnumerable<IItemsContextMenuCommandSection> Sections
		{
			get { return null; }
		}

		/// <summary>
		/// Each dispatch route (by command ID, by mouse double-click, by shortcut) has two
		/// overloads. One takes a command context plus context-specific commands, and the other
		/// takes an ItemsContextMenuCommandsData. Here both overloads of each route report false.
		/// </summary>
		public bool ExecuteCommandByID(string commandID, ItemsContextMenuCommandContext ctx, ItemsContextSpecificCommands contextSpecificCommands)
		{
			return false;
		}

		public bool ExecuteCommandByID(string commandID, ItemsContextMenuCommandsData ctx)
		{
			return false;
		}

		public bool ExecuteCommandFromMouseDoubleClick(ItemsContextMenuCommandContext ctx, ItemsContextSpecificCommands contextSpecificCommands)
		{
			return false;
		}

		public bool ExecuteCommandFromMouseDoubleClick(ItemsContextMenuCommandsData ctx)
		{
			return false;
		}

		public bool ExecuteCommandFromShortcut(KeyCombination shortcut, ItemsContextMenuCommandContext ctx, ItemsContextSpecificCommands contextSpecificCommands)
		{
			return false;
		}

		public bool ExecuteCommandFromShortcut(KeyCombination shortcut, ItemsContextMenuCommandsData ctx)
		{
			return false;
		}
	}
}
