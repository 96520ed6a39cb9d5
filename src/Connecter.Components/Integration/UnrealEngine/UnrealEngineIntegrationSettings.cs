/*
 * Constants and paths for the Unreal Engine integration. ComponentRootDirectory is null until
 * Initialize runs, which happens in UnrealEngineSettingsProvider's constructor, so
 * Package.FilePath must not be read before then.
 */
using System;
using Connecter.IO;

namespace Connecter.Components.Integration.UnrealEngine
{
	internal static class UnrealEngineIntegrationSettings
	{
		public const string ComponentName = "UnrealEngineIntegration";

		public const string PluginName = "Unreal Engine integration";

		public const string UnrealEngineAppName = "Unreal Engine";

		public const string ContentFolderName = "Content";

		public static readonly Guid ClientGuid = Guid.Parse("256e8cb6-7818-4943-a45c-59396249b9f2");
		public static readonly Guid PluginGuid = Guid.Parse("4811d501-3bf5-425c-9583-9e3b093d215f");

		public static DirectoryPath ComponentRootDirectory { get; private set; } = null;

		public static string IntegrationDisplayName = "Unreal Engine";

		public static void Initialize(ISettingsManager settingsManager)
		{
			// The root is the UnrealEngineIntegration child of the shared components data
			// directory.
			ComponentRootDirectory = settingsManager.ComponentsDataDirectory.GetChildDirectoryPath(ComponentName);
		}

		public static class Package
		{
			/// <summary>
			/// Resolves to Package\UnrealEnginePlugin.zip under the component root and is
			/// recomputed on every read.
			/// </summary>
			public static FilePath FilePath => ComponentRootDirectory.GetFilePath("Package", "UnrealEnginePlugin.zip");

			public static readonly Guid Guid = Guid.Parse("5be1f663-77de-4d4c-97fd-10887f9dc067");
			public static readonly VersionInfo Version = new VersionInfo(0, 9, 2);
			public const int ContentVersion = 5;
		}
	}
}
