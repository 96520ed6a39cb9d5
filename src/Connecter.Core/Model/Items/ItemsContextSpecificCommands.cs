/*
 * Holds one sequence of context menu commands and exposes typed, filtered views of it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Items
{
    public class ItemsContextSpecificCommands
    {
        public static ItemsContextSpecificCommands Create(params IItemsContextMenuCommandBase[] commands)
        {
            return new ItemsContextSpecificCommands(commands);
        }

        public IEnumerable<IItemsContextMenuCommandBase> AllCommands { get; private set; }

        /// <summary>
        /// OfType filters lazily, so each enumeration re-reads AllCommands. An item implementing
        /// both interfaces appears in both views, and one implementing neither appears only in
        /// AllCommands.
        /// </summary>
        public IEnumerable<IItemsContextMenuCommand> Commands => AllCommands.OfType<IItemsContextMenuCommand>();

        public IEnumerable<IItemsContextMenuVisualCommand> VisualCommands => AllCommands.OfType<IItemsContextMenuVisualCommand>();

        public ItemsContextSpecificCommands(IEnumerable<IItemsContextMenuCommandBase> commands)
        {
            AllCommands = commands;
        }
    }
}
