using System.Threading.Tasks;

namespace Connecter.Extensibility
{
    /// <summary>
    /// A condition which could cancel the shutdown flow
    /// </summary>
    public interface IShutDownCondition
    {
        /// <summary>
        /// Returning StopShutdown cancels the whole shutdown flow.
        /// </summary>
        Task<ShutdownAction> ExecuteAsync();
    }

    public enum ShutdownAction
    {
        StopShutdown,
        ContinueShutdown
    }
}
