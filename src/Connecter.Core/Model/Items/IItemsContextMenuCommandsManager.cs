/*
 * Finds and runs context menu commands by ID, from a mouse double-click or from a key shortcut.
 * Each trigger is offered for raw command data or for a built context with optional
 * context-specific commands, and each call returns a bool.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model.Items
{
  public interface IItemsContextMenuCommandsManager
  {
    IEnumerable<IItemsContextMenuCommandSection> Sections { get; }

    /// <summary>
    /// Uses the base command type, so it can hold both menu commands and visual commands.
    /// </summary>
    IEnumerable<IItemsContextMenuCommandBase> AllCommands { get; }

    IEnumerable<IItemsContextMenuVisualCommand> VisualCommands { get; }

    bool ExecuteCommandByID( string commandID, ItemsContextMenuCommandsData data );

    /// <summary>
    /// The contextSpecificCommands parameter defaults to null when omitted, here and in the other
    /// context overloads.
    /// </summary>
    bool ExecuteCommandByID( string commandID, ItemsContextMenuCommandContext ctx,
      ItemsContextSpecificCommands contextSpecificCommands = null );

    bool ExecuteCommandFromMouseDoubleClick( ItemsContextMenuCommandsData data );

    bool ExecuteCommandFromMouseDoubleClick( ItemsContextMenuCommandContext ctx,
      ItemsContextSpecificCommands contextSpecificCommands = null );

    bool ExecuteCommandFromShortcut( KeyCombination shortcut, ItemsContextMenuCommandsData data );

    bool ExecuteCommandFromShortcut( KeyCombination shortcut, ItemsContextMenuCommandContext ctx,
      ItemsContextSpecificCommands contextSpecificCommands = null );
  }
}
