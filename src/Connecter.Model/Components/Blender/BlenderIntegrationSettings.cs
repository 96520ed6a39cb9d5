/*
 * Holds fixed names and values for the Blender integration component. ComponentRootDirectory stays
 * unset until Initialize derives it as a BlenderIntegration child of the components data
 * directory.
 */
using Connecter.IO;

namespace Connecter.Model.Components.Blender
{
    internal static class BlenderIntegrationSettings
    {
        public const string ComponentName = "BlenderIntegration";

        public static readonly VersionInfo PluginVersion = new VersionInfo(0, 0, 1);


        public const int PopupNotificationDelayInSeconds = 15;

        public static DirectoryPath ComponentRootDirectory { get; private set; }

        public static void Initialize(ISettingsManager settingsManager)
        {
            ComponentRootDirectory = settingsManager.ComponentsDataDirectory.GetChildDirectoryPath(ComponentName);
        }
    }
}
