/*
 * A menu element holding child commands, with its own status for a given context.
 */
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IItemsContextMenuCommandGroup : IItemsContextMenuElement
  {
    IEnumerable<IItemsContextMenuCommand> ContextMenuCommands { get; }

    CommandStatus GetStatus( ItemsContextMenuCommandContext ctx );
  }
}
