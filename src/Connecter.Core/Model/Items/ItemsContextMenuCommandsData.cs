/*
 * Immutable pairing of the context a menu command runs in with the commands specific to that
 * context; the constructor sets both values once.
 */
namespace Connecter.Model.Items
{
    public class ItemsContextMenuCommandsData
    {
        public ItemsContextMenuCommandContext CommandContext { get; private set; }
        public ItemsContextSpecificCommands ContextSpecificCommands { get; private set; }

        public ItemsContextMenuCommandsData(
            ItemsContextMenuCommandContext commandContext,
            ItemsContextSpecificCommands contextSpecificCommands)
        {
            CommandContext = commandContext;
            ContextSpecificCommands = contextSpecificCommands;
        }
    }
}
