/*
 * A section of menu elements of one command type, with a test for whether it contains a given
 * element.
 */
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IItemsContextMenuCommandSection
  {
    ItemsContextMenuCommandType CommandType { get; }

    IEnumerable<IItemsContextMenuElement> Elements { get; }

    bool ContainsCommand( IItemsContextMenuElement command );
  }
}
