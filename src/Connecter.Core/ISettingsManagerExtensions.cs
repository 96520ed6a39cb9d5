using System;

using Connecter.Diagnostics;
using Connecter.IO;

namespace Connecter
{
    /// <summary>
    /// This class is part of the Connecter Component Framework.
    /// 
    /// Use it within components, to create a well-known data directories
    /// for the component.
    /// </summary>
    public static class ISettingsManagerExtensions
    {
        /// <summary>
        /// The setting key for version-control prompt preferences; other code must not reuse it for
        /// a different value.
        /// </summary>
        private const ushort VersionControlUserInteractionSettingsKey = 66;

        public static DirectoryPath GetComponentDirectory(this ISettingsManager settingsManager, String componentName)
        {
            return settingsManager.ComponentsDataDirectory.GetChildDirectoryPath(componentName);
        }

        /// <summary>
        /// Retrieves new directory used to store temporary files. 
        /// The directory is relative to the <see cref="ISettingsManager.TemporaryDataDirectory"/> and 
        /// is named by a new random guid.
        /// </summary>
        public static DirectoryPath GetRandomTempDataDirectory(this ISettingsManager settingsManager)
        {
            // Each call gives a new path under the temporary data directory, named by a new GUID,
            // so repeated calls do not collide; the directory itself is not created here.
            return settingsManager
                .TemporaryDataDirectory
                .GetChildDirectoryPath(GuidGenerator.NewStringGuid(false));
        }

        /// <summary>
        /// Gets new random file path in the <see cref="ISettingsManager.TemporaryDataDirectory"/> 
        /// using provided <see cref="FileExtension"/>.
        /// </summary>
        public static FilePath GetRandomTempFile(this ISettingsManager settingsManager, FileExtension fileExtension)
        {
            // Example: a GUID string followed by the extension, such as the GUID followed by
            // ".txt", assuming the extension's ToString includes the dot.
            return settingsManager
                    .TemporaryDataDirectory
                    .GetFilePath( String.Format("{0}{1}", GuidGenerator.NewStringGuid(false), fileExtension) );
        }

        public static FilePath GetTempFile(this ISettingsManager settingsManager, FileName fileName)
        {
            // Fixed names return the same path on every call, so callers sharing a name share the
            // file.
            return settingsManager.TemporaryDataDirectory.GetFilePath(fileName);
        }
        public static FilePath GetTempFile(this ISettingsManager settingsManager, String fileName)
        {
            return settingsManager.TemporaryDataDirectory.GetFilePath(fileName);
        }

        public static VersionControlUserInteractionSettings GetVersionControlUserInteractionSettigs(this ISettingsManager settingsManager)
        {
            // Any failure while reading or deserializing falls back to the defaults, so corrupt
            // stored settings never stop the caller.
            try
            {
                return settingsManager.TryGetSettingValueJSON_WithFactoryMethod(
                    VersionControlUserInteractionSettingsKey,
                    VersionControlUserInteractionSettings.CreateDefault);
            }
            catch (Exception)
            {
                return VersionControlUserInteractionSettings.CreateDefault();
            }
        }

        public static void SetVersionControlUserInteractionSettigs(
            this ISettingsManager settingsManager,
            VersionControlUserInteractionSettings settigs)
        {
            settingsManager.SetSettingValueJSON(
                VersionControlUserInteractionSettingsKey,
                settigs);
        }
    }
}
