using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;

namespace Connecter
{
    /// <summary>
    /// Runs the exported start and shutdown actions (the start hands in what composition returns)
    /// at the moments their interfaces name, each kind in its OrderingPriority order (lower first,
    /// see StartupActionPriorities).
    /// </summary>
    public static class AppActions
    {
        /// <summary>
        /// After the core services, while the main window is still being created.
        /// </summary>
        public static void ExecuteCoreInitializationActions(IEnumerable<ICoreInitializationAction> actions)
        {
            foreach (var action in actions.OrderBy(a => a.OrderingPriority))
            {
                action.Execute();
            }
        }

        /// <summary>
        /// Between the main window's creation and the startup actions.
        /// </summary>
        public static void ExecuteInitializationActions(IEnumerable<IInitializationAction> actions)
        {
            foreach (var action in actions.OrderBy(a => a.OrderingPriority))
            {
                action.Execute();
            }
        }

        /// <summary>
        /// Each action is awaited before the next one starts.
        /// </summary>
        public static async Task ExecuteStartupActionsAsync(IEnumerable<IStartupAction> actions)
        {
            foreach (var action in actions.OrderBy(a => a.OrderingPriority))
            {
                await action.ExecuteAsync();
            }
        }

        /// <summary>
        /// The first condition that answers StopShutdown stops the shutdown; the later ones are
        /// not asked.
        /// </summary>
        public static async Task<ShutdownAction> ExecuteShutdownConditionsAsync(IEnumerable<IShutDownCondition> conditions)
        {
            foreach (var condition in conditions)
            {
                if (await condition.ExecuteAsync() == ShutdownAction.StopShutdown)
                {
                    return ShutdownAction.StopShutdown;
                }
            }
            return ShutdownAction.ContinueShutdown;
        }

        public static async Task ExecuteShutdownActionsAsync(IEnumerable<IShutdownAction> actions)
        {
            foreach (var action in actions.OrderBy(a => a.OrderingPriority))
            {
                await action.ExecuteAsync();
            }
        }
    }
}
