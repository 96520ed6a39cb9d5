using System.Threading.Tasks;

namespace Connecter.Extensibility.Integration
{
    /// <summary>
    /// Offers both sync and async registration of integration plugins.
    /// </summary>
    public interface IIntegrationPluginsService
    {
        void RegisterPlugin(IIntegrationPlugin plugin);

        void UnregisterPlugin(IIntegrationPlugin plugin);

        Task RegisterPluginAsync(IIntegrationPlugin plugin);

        Task UnregisterPluginAsync(IIntegrationPlugin plugin);
    }
}
