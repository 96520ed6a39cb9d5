/*
 * Static 3ds Max integration settings. The script version, the script and manifest file names, and
 * two case-insensitive extension sets are ready as soon as the type loads. The directory and file
 * paths stay unset until Initialize(settingsManager) derives them all from the settings manager.
 * Only Initialize assigns those paths, through private setters, so it must run before any of them
 * is read.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;

namespace Connecter.Model.MaxIntegration
{
    public static class MaxIntegrationSettings
    {
        //--------------------------------------------------------------------------------------------------------------------------
        // Constants
        //--------------------------------------------------------------------------------------------------------------------------

        public static readonly VersionInfo CurrentVersion = new VersionInfo(2, 56, 14);
        public static readonly FileName ScriptFileName = FileName.Create("ConnecterScript.mse");
        public static readonly FileName ScriptManifestFileName = FileName.Create("ConnecterScriptManifest.json");
        /// <summary>
        /// Assigned in the static constructor rather than inline, because it has to be filled after
        /// MainExtensions is extended there.
        /// </summary>
        public static readonly HashSet<string> AllExtensions;
        /// <summary>
        /// Uses OrdinalIgnoreCase, so lookups such as ".MAX" and ".max" hit the same entry.
        /// </summary>
        public static readonly HashSet<string> MainExtensions = new HashSet<string>(new[] {
            ".mat",
            ".max"
        }, StringComparer.OrdinalIgnoreCase);

        //--------------------------------------------------------------------------------------------------------------------------
        // Static Constructors
        //--------------------------------------------------------------------------------------------------------------------------

        static MaxIntegrationSettings()
        {
            // Static field initializers run before the static constructor body, so MainExtensions
            // already exists when this block adds to it.
            AllExtensions = new HashSet<string>(new[] {
                ".obj",
                ".fbx",
                ".3ds",
                ".prj",
                ".dae",
                ".dwg",
                ".dxf",
                ".ai",
                ".skp",
                ".ige",
                ".igs",
                ".iges",
                ".rvt",
            }, StringComparer.OrdinalIgnoreCase);

            // After this line MainExtensions holds ".mat", ".max" and ".c4d".
            MainExtensions.Add(".c4d");
            // Adds the main extensions to AllExtensions, so every main extension also counts as a
            // supported extension.
            AllExtensions.AddRange(MainExtensions);
        }

        //--------------------------------------------------------------------------------------------------------------------------
        // Methods
        //--------------------------------------------------------------------------------------------------------------------------

        public static void Initialize(ISettingsManager settingsManager)
        {
            // All integration data lives under a "3DsMaxIntegration" folder inside the plugins
            // data directory.
            ScriptIntegrationDirectory = settingsManager.PluginsDataDirectory.GetChildDirectoryPath("3DsMaxIntegration");
            // The script is installed straight into the integration directory rather than into a
            // separate location.
            ScriptInstallationDirectory = ScriptIntegrationDirectory;
            // External messages use the settings manager's integration buffer directory, not a
            // folder under the integration root.
            ExternalMessagesDirectory = settingsManager.IntegrationBufferDirectory;
            WorkingDirectory = ScriptIntegrationDirectory.GetChildDirectoryPath("working_dir");
            ScriptFilePath = ScriptInstallationDirectory.GetFilePath(ScriptFileName);
            // The log file sits in a "logs" subfolder of the integration directory.
            ScriptLogFilePath = ScriptIntegrationDirectory.GetFilePath("logs", "ConnecterMaxScriptLog.txt");
        }

        //--------------------------------------------------------------------------------------------------------------------------
        // Static Properties
        //--------------------------------------------------------------------------------------------------------------------------

        public static DirectoryPath WorkingDirectory
        {
            get;
            private set;
        }

        public static DirectoryPath ScriptIntegrationDirectory
        {
            get;
            private set;
        }

        public static DirectoryPath ExternalMessagesDirectory
        {
            get;
            private set;
        }

        public static DirectoryPath ScriptInstallationDirectory
        {
            get;
            private set;
        }

        public static FilePath ScriptFilePath
        {
            get;
            private set;
        }

        public static FilePath ScriptLogFilePath
        {
            get;
            private set;
        }
    }
}
