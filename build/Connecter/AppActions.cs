using System.Linq;
using System.Threading.Tasks;
using Connecter.Composition;
using Connecter.Extensibility;

namespace Connecter
{
    /// <summary>
    /// Runs the exported start and shutdown actions at the moments their interfaces name, each
    /// kind in its OrderingPriority order (lower first, see StartupActionPriorities).
    /// </summary>
    public static class AppActions
    {
        /// <summary>
        /// After the core services, while the main window is still being created.
        /// </summary>
        public static void ExecuteCoreInitializationActions()
        {
            foreach (var action in CompositionCore.GetMany<ICoreInitializationAction>().OrderBy(a => a.OrderingPriority))
            {
                action.Execute();
            }
        }

        /// <summary>
        /// Between the main window's creation and the startup actions.
        /// </summary>
        public static void ExecuteInitializationActions()
        {
            foreach (var action in CompositionCore.GetMany<IInitializationAction>().OrderBy(a => a.OrderingPriority))
            {
                action.Execute();
            }
        }

        /// <summary>
        /// Each action is awaited before the next one starts.
        /// </summary>
        public static async Task ExecuteStartupActionsAsync()
        {
            foreach (var action in CompositionCore.GetMany<IStartupAction>().OrderBy(a => a.OrderingPriority))
            {
                await action.ExecuteAsync();
            }
        }

        /// <summary>
        /// The first condition that answers StopShutdown stops the shutdown; the later ones are
        /// not asked.
        /// </summary>
        public static async Task<ShutdownAction> ExecuteShutdownConditionsAsync()
        {
            foreach (var condition in CompositionCore.GetMany<IShutDownCondition>())
            {
                if (await condition.ExecuteAsync() == ShutdownAction.StopShutdown)
                {
                    return ShutdownAction.StopShutdown;
                }
            }
            return ShutdownAction.ContinueShutdown;
        }

        public static async Task ExecuteShutdownActionsAsync()
        {
            foreach (var action in CompositionCore.GetMany<IShutdownAction>().OrderBy(a => a.OrderingPriority))
            {
                await action.ExecuteAsync();
            }
        }
    }
}
