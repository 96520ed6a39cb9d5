using System.Threading.Tasks;

namespace Connecter.Extensibility
{
    /// <summary>
    /// An action wich executes right after the application startup.
    /// 
    /// All actions are going to wait each other along the order specified.
    /// </summary>
    public interface IStartupAction : IOrderable
    {
        /// <summary>
        /// Each action is awaited before the next one starts, so a slow action delays all actions
        /// after it.
        /// </summary>
        Task ExecuteAsync();
    }
}
