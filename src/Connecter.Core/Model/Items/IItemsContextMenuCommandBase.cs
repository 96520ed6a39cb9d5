/*
 * Common shape of orderable context menu commands: an ID, shortcut configurations, a double-click
 * priority, and an Execute that takes the command context.
 */
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IItemsContextMenuCommandBase : IOrderable
  {
    string ID { get; }

    IEnumerable<ItemsContextMenuCommandShortcutConfiguration> ShortcutConfigurations { get; }

    Priority MouseDoubleClickPriority { get; }

    void Execute( ItemsContextMenuCommandContext ctx );
  }
}
