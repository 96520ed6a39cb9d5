/*
 * Adds batch helpers to the context-menu service that register elements, unregister elements, or
 * unregister by ID. Each helper calls the matching single-item method once per argument, in
 * argument order. An empty argument list calls nothing. If one call throws, the loop stops, so
 * earlier items stay processed and later ones are left alone.
 */
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    public static class IItemsContextMenuServiceExtensions
    {
        public static void RegisterCommands(this IItemsContextMenuService service, params IItemsContextMenuElement[] commands)
        {
            foreach (var command in commands)
                service.RegisterCommand(command);
        }

        public static async Task RegisterCommandsAsync(this IItemsContextMenuService service, params IItemsContextMenuElement[] commands)
        {
            // Each registration is awaited before the next starts, so calls never overlap;
            // ConfigureAwait(false) lets the rest of the loop continue without returning to the
            // caller's synchronization context.
            foreach (var command in commands)
                await service.RegisterCommandAsync(command).ConfigureAwait(false);
        }

        public static void UnregisterCommands(this IItemsContextMenuService service, params IItemsContextMenuElement[] commands)
        {
            foreach (var command in commands)
                service.UnregisterCommand(command);
        }

        public static async Task UnregisterCommandsAsync(this IItemsContextMenuService service, params IItemsContextMenuElement[] commands)
        {
            foreach (var command in commands)
                await service.UnregisterCommandAsync(command).ConfigureAwait(false);
        }

        public static void UnregisterCommandsWithIDs(this IItemsContextMenuService service, params string[] commandIDs)
        {
            foreach (var commandID in commandIDs)
                service.UnregisterCommandWithID(commandID);
        }

        public static async Task UnregisterCommandsWithIDsAsync(this IItemsContextMenuService service, params string[] commandIDs)
        {
            foreach (var commandID in commandIDs)
                await service.UnregisterCommandWithIDAsync(commandID).ConfigureAwait(false);
        }
    }
}
