/*
 * Holds fixed names and identifiers for the Blender integration and builds its file paths under a
 * component data directory. Initialize must run first. DropFilePath and PackageFilePath both
 * resolve against ComponentRootDirectory, which stays null until Initialize sets it to the
 * ComponentName child of the settings manager's components data directory.
 */
using System;
using Connecter.IO;

namespace Connecter.Components.Integration.Blender
{
	internal static class BlenderIntegrationSettings
	{
		public const string PackageFileName              = "BlenderPlugin.zip";
		public const string IntegrationDisplayName       = "Blender";
		public const string PluginName                   = "Blender integration";
		public const int PopupNotificationDelayInSeconds = 15;
		public const string ComponentName                = "BlenderIntegration";
		public const string IntegrationIntallerUILocation = "To install go to Integrations -> Blender Integration Installer";
		public const string ConfigFileName = "config.json";
		public const string DropFileName = "f5ccf53df53a49e0b4342c305a0745ae.ctrdrop";
		public const string NewVersionPackageExtension = ".cntrbpkg";
		public static readonly Guid PluginGuid = Guid.Parse("23cbc275-d711-41f6-bef7-e9dd12b40c3b");

		public static FilePath DropFilePath
		{
			get
			{
				return ComponentRootDirectory.GetFilePath(DropFileName);
			}
		}
		/// <summary>
		/// Only Initialize can assign this; calling it again changes the root for later path
		/// lookups.
		/// </summary>
		public static DirectoryPath ComponentRootDirectory { get; private set; }
		public static FilePath PackageFilePath { get { return ComponentRootDirectory.GetFilePath(PackageFileName); } }

		public static void Initialize(ISettingsManager settingsManager)
		{
			ComponentRootDirectory = settingsManager.ComponentsDataDirectory.GetChildDirectoryPath(ComponentName);
		}
	}
}
