using System.Threading.Tasks;

namespace Connecter.Extensibility
{
    /// <summary>
    /// Offers both sync and async registration of tool plugins.
    /// </summary>
    public interface IToolPluginsService
    {
        void RegisterPlugin(IToolPlugin toolPlugin);

        void UnregisterPlugin(IToolPlugin toolPlugin);

        Task RegisterPluginAsync(IToolPlugin toolPlugin);

        Task UnregisterPluginAsync(IToolPlugin toolPlugin);
    }
}
