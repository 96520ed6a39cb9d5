using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.IO;

namespace Connecter.Extensibility.Integration
{
    /// <summary>
    /// Installs or updates one integration plugin, identified by ID.
    /// </summary>
    public interface IIntegrationPluginInstaller
    {
        Guid ID { get; }
        
        String PluginName { get; }

        VersionInfo IntegrationVersion { get; }

        IEnumerable<IntegrationPluginPackageInfo> Packages { get; }

        /// <summary>
        /// Updates from the version bundled with the app rather than from downloaded packages.
        /// </summary>
        Task<IntegrationPluginUpdateResult> UpdateFromBuildInVersionAsync();

        Task<IntegrationPluginUpdateResult> UpdatePackagesAsync(IntegrationPluginPackagesUpdateData packagesUpdateData);
    }
}
