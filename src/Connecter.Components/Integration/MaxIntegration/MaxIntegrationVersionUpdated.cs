
/*
 * Domain event that carries only the integration version it reports, which is set once at
 * construction.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    internal class MaxIntegrationVersionUpdated : IDomainEvent
    {
        public VersionInfo Version { get; private set; }

        public MaxIntegrationVersionUpdated(VersionInfo version)
        {
            Version = version;
        }
    }
}
