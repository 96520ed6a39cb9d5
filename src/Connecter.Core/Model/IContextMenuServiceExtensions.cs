/*
 * Adds batch forms of the context menu service's register and unregister calls. Each one walks the
 * given commands in order and hands them one at a time to the matching single-command method.
 */
using System.Threading.Tasks;

namespace Connecter.Model
{
    public static class IContextMenuServiceExtensions
    {
        public static void RegisterCommands<TCommand>(this IContextMenuService<TCommand> service, params TCommand[] commands)
        {
            // If a call throws, the loop stops, and the commands already handled stay registered.
            foreach (TCommand command in commands)
            {
                service.RegisterCommand(command);
            }
        }

        public static async Task RegisterCommandsAsync<TCommand>(this IContextMenuService<TCommand> service, params TCommand[] commands)
        {
            foreach (TCommand command in commands)
            {
                // Each registration is awaited before the next starts, so commands register
                // strictly one after another. ConfigureAwait(false) lets the continuation run off
                // the caller's context.
                await service.RegisterCommandAsync(command).ConfigureAwait(false);
            }
        }

        public static void UnregisterCommands<TCommand>(this IContextMenuService<TCommand> service, params TCommand[] commands)
        {
            foreach (TCommand command in commands)
            {
                service.UnregisterCommand(command);
            }
        }

        public static async Task UnregisterCommandsAsync<TCommand>(this IContextMenuService<TCommand> service, params TCommand[] commands)
        {
            foreach (TCommand command in commands)
            {
                await service.UnregisterCommandAsync(command).ConfigureAwait(false);
            }
        }
    }
}
