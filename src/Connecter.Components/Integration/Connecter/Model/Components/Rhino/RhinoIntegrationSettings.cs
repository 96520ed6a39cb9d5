/*
 * Holds the Rhino integration's fixed names, identifiers and built-in version, plus the component
 * and package directories. Those directories stay null until Initialize derives them from the
 * settings manager's components data directory.
 */
using Connecter.IO;
using System;

namespace Connecter.Model.Components.Rhino
{
    internal static class RhinoIntegrationSettings
    {
        private const string ComponentName = "RhinoIntegration";
        
        public const string IntegrationDisplayName = "Rhino";
        public const string PluginName = "Rhino integration";

        public const string RHIFileName = "RhinoPlugin.rhi";
        public const string ConnecterConfigFileName = "connecterConfig.json";

        public static readonly Guid PluginGuid = Guid.Parse("15147df2-98b4-49dd-a875-e3882635dce9");
        public static readonly Guid PackageGuid = Guid.Parse("791c829e-d6c1-486e-be56-b1d0c792487d");

        public static readonly VersionInfo BuildInIntegrationVersion = new VersionInfo(0, 5, 0);

        public static DirectoryPath ComponentDirectory { get; private set; }

        public static DirectoryPath PackageDirectory { get; private set; }

        /// <summary>
        /// Rebuilt on each read from PackageDirectory, so it needs Initialize first; the result is
        /// ComponentsDataDirectory/RhinoIntegration/Package/RhinoPlugin.zip.
        /// </summary>
        public static FilePath PackageFilePath { get { return PackageDirectory.GetFilePath("RhinoPlugin.zip"); } }
        
        public static void Initialize(ISettingsManager settingsManager)
        {
            ComponentDirectory = settingsManager.ComponentsDataDirectory.GetChildDirectoryPath(ComponentName);
            // Package sits under the component directory, so this line must follow the one above.
            PackageDirectory = ComponentDirectory.GetChildDirectoryPath("Package");
        }
    }
}
