/*
 * Holds the fixed names, identifiers and plugin log file name that the Cinema4D integration
 * classes share; the class has no state and needs no setup.
 */
using Connecter.IO;

using System;

using Path = System.IO.Path;

namespace Connecter.Components.Integration.Cinema4D
{
    static class Cinema4DComponentSettings
    {
        public const string PackageFileName = "Cinema4DPlugin.zip";
        public const string MaxonFolderName = "MAXON";
        public const string ApplicationName = "Cinema4D";
        public const string IntegrationDisplayName = "Cinema4D";
        public const string PluginName = "Cinema4D integration";
        public const string ComponentName = "Cinema4DIntegration";
        public const string PluginInstallerUILocation = "To update go to Integrations -> Cinema4D Integration Installer";
        public static readonly Guid CliendGuid = Guid.Parse("ede7a327-2a3e-48c6-8259-d3be5094b20d");
        public static readonly Guid PackageGuid = Guid.Parse("d18fc696-7816-4d5e-8a3e-76ff478815cc");
        /// <summary>
        /// Cinema4DLogsLocator compares this name with each file name found directly inside the
        /// Cinema4D version folders to decide which files are plugin logs.
        /// </summary>
        public static readonly FileName PluginLogFileName = FileName.Create("c4dconnecter.log");
        public static readonly Guid PluginGuid = Guid.Parse("2ec27aaf-45fa-4330-b117-f0e3a540197c");
    }
}
