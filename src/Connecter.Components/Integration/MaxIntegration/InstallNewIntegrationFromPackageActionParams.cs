/*
 * Holds the raw bytes of the zipped package that InstallNewIntegrationFromPackageAction opens and
 * validates.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    internal class InstallNewIntegrationFromPackageActionParams
    {
        public byte[] PackageBytes { get; private set; }

        public InstallNewIntegrationFromPackageActionParams(byte[] packageBytes) 
        {
            PackageBytes = packageBytes;
        }
    }
}
