/*
 * Holds the 3ds Max integration's constants, file paths and persisted settings in one place.
 * Initialize must run first: it stores the plugin settings provider that every settings accessor
 * reads and writes, and it derives the component, working, script and log locations from the
 * settings manager. Paths with private setters are fixed at that point, while the manifest and
 * drop-script paths are rebuilt from the current directories on each read. The dedicated-instance
 * and developer settings are kept as JSON under their keys, and writing the developer settings
 * raises DevSettingsChanged.
 */
using System;
using System.Collections.Generic;
using Connecter;
using Connecter.Extensibility;
using Connecter.IO;
using sybelio;

namespace Connecter.Components.Integration.MaxIntegration
{
	internal class MaxIntegrationSettings : IDedicatedInstanceSettingsProvider
	{
		/// <summary>
		/// Instance view over the static dedicated-instance setting: a read returns FilePath.Empty
		/// when no configuration is stored, and otherwise the stored full path converted back to a
		/// FilePath.
		/// </summary>
		public FilePath ExeFilePath
		{
			get
			{
				DedicatedMaxInstanceConfiguration dedicatedMaxInstanceConfig = MaxIntegrationSettings.DedicatedMaxInstanceConfig;
				FilePath result;
				if (dedicatedMaxInstanceConfig == null)
				{
					result = FilePath.Empty;
				}
				else
				{
					result = dedicatedMaxInstanceConfig.ExeFileFullPath.ToFilePath();
				}
				return result;
			}
			set
			{
				// A null or empty path removes the stored configuration instead of saving an empty
				// one, so a later read yields FilePath.Empty again.
				if (value.IsNullOrEmpty())
				{
					MaxIntegrationSettings.msPluginSettingsProvider.DeleteSetting(MaxIntegrationSettingsKeys.DedicatedMaxInstanceConfig);
					return;
				}
				MaxIntegrationSettings.msPluginSettingsProvider.SetSettingValueJSON(MaxIntegrationSettingsKeys.DedicatedMaxInstanceConfig, new DedicatedMaxInstanceConfiguration(value.FullPath));
			}
		}

		public static event SingleValueArgsEventHandler<MaxIntegrationDevSettings> DevSettingsChanged;

		private static void RaiseMaxIntegrationDevSettingsChanged(MaxIntegrationDevSettings settings)
		{
			// Copying the delegate to a local before the null check means a handler removed on
			// another thread between the check and the call cannot lead to invoking null.
			SingleValueArgsEventHandler<MaxIntegrationDevSettings> devSettingsChanged = MaxIntegrationSettings.DevSettingsChanged;
			if (devSettingsChanged != null)
			{
				// The sender is null because the event is static and has no owning instance.
				devSettingsChanged(null, new SingleValueEventArgs<MaxIntegrationDevSettings>(settings));
			}
		}

		private const string ComponentName = "3DsMaxIntegration";

		public const string IntegrationDisplayName = "3ds Max";

		public const string MaxAppName = "3ds Max";

		public const string PluginName = "3ds Max integration";

		public const string DedicatedInstanceManagementLocationInUI = "Integrations >  Dedicated 3ds Max";

		public const string ToSetupMaxGoToNotificationMessage = "To setup 3ds Max dedicated instance go to Integrations >  Dedicated 3ds Max";

		public static readonly Guid PluginGuid = Guid.Parse("7b95ff5a-7835-49d7-a2d7-46ce945658d7");

		private static IPluginSettingsProvider msPluginSettingsProvider;

		public static readonly VersionInfo BuildInIntegrationVersion = new VersionInfo(2, 80, 59);

		public static readonly FileName IntegrationManifestFileName = FileName.Create("IntegrationManifest.json");

		public static readonly VersionInfo ConnecterScriptBuildInVersion = new VersionInfo(2, 60, 65);

		public static readonly Guid ConnecterScriptPackageGuid = Guid.Parse("69875683-c5fc-4889-b6c1-0e472a76868a");

		public static readonly FileName ConnecterScriptFileName = FileName.Create("ConnecterScript.ms");

		public static readonly FileName ConnecterScriptEncryptedFileName = FileName.Create("ConnecterScript.mse");

		public static readonly FileName ConnecterScriptManifestFileName = FileName.Create("ConnecterScriptManifest.json");

		public static readonly VersionInfo MatDropScriptBuildInPluginVersion = new VersionInfo(0, 0, 6);

		public static readonly Guid MatDropScriptPackageGuid = Guid.Parse("b9fca841-f915-4269-a21d-b6d85bb25000");

		public static readonly FileName MatDropScriptFileName = FileName.Create("ConnecterMatDrop.mse");

		public static readonly FileName MatDropScriptManifestFileName = FileName.Create("ConnecterMatDropManifest.json");

		public static readonly VersionInfo BridgeScriptBuildInPluginVersion = new VersionInfo(0, 0, 44);

		public static readonly Guid BridgeScriptPackageGuid = Guid.Parse("73537c98-dbb7-4cfb-b1e5-1aa146d005d3");

		public static readonly FileName BridgeScriptFileName = FileName.Create("ConnecterBridge.mse");

		public static readonly FileName BridgeScriptManifestFileName = FileName.Create("ConnecterBridgeManifest.json");

		/// <summary>
		/// The comparer is case-insensitive, so ".FBX" and ".fbx" both match; the static
		/// constructor also adds every main extension, making this the full supported set.
		/// </summary>
		public static readonly HashSet<string> AllExtensions = new HashSet<string>(new string[]
		{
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
			".rvt"
		}, StringComparer.OrdinalIgnoreCase);

		public static readonly HashSet<string> MainExtensions = new HashSet<string>(new string[]
		{
			".mat",
			".max",
			".c4d"
		}, StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Recomputed from ComponentDirectory on every read, so it is only meaningful after
		/// Initialize has set that directory.
		/// </summary>
		public static FilePath IntegrationManifestFilePath
		{
			get
			{
				return MaxIntegrationSettings.ComponentDirectory.GetFilePath(MaxIntegrationSettings.IntegrationManifestFileName);
			}
		}

		public static FilePath ConnecterScriptFilePath { get; private set; }

		public static FilePath ConnecterScriptLogFilePath { get; private set; }

		public static FilePath MatDropScriptManifestFilePath
		{
			get
			{
				return MaxIntegrationSettings.ScriptInstallationDirectory.GetFilePath(MaxIntegrationSettings.MatDropScriptManifestFileName);
			}
		}

		public static FilePath MatDropScriptPackageDestinationFilePath
		{
			get
			{
				return MaxIntegrationSettings.ScriptInstallationDirectory.GetFilePath(MaxIntegrationSettings.MatDropScriptFileName);
			}
		}

		public static FilePath BridgeScriptFilePath { get; private set; }

		public static FilePath BridgeScriptManifestFilePath
		{
			get
			{
				return MaxIntegrationSettings.ScriptInstallationDirectory.GetFilePath(MaxIntegrationSettings.BridgeScriptManifestFileName);
			}
		}

		public static DirectoryPath WorkingDirectory { get; private set; }

		public static DirectoryPath ComponentDirectory { get; private set; }

		public static DirectoryPath ExternalMessagesDirectory { get; private set; }

		public static DirectoryPath ScriptInstallationDirectory { get; private set; }

		public static DedicatedMaxInstanceConfiguration DedicatedMaxInstanceConfig
		{
			get
			{
				// ExeFilePath treats a null result here as meaning that no dedicated instance is
				// configured.
				return MaxIntegrationSettings.msPluginSettingsProvider.TryGetSettingValueJSON<DedicatedMaxInstanceConfiguration>(MaxIntegrationSettingsKeys.DedicatedMaxInstanceConfig);
			}
			set
			{
				MaxIntegrationSettings.msPluginSettingsProvider.SetSettingValueJSON(MaxIntegrationSettingsKeys.DedicatedMaxInstanceConfig, value);
			}
		}

		public static MaxIntegrationDevSettings DevSettings
		{
			get
			{
				return MaxIntegrationSettings.msPluginSettingsProvider.TryGetSettingValueJSON<MaxIntegrationDevSettings>(MaxIntegrationSettingsKeys.DevSettings);
			}
			set
			{
				// The value is saved before subscribers are notified of the change.
				MaxIntegrationSettings.msPluginSettingsProvider.SetSettingValueJSON(MaxIntegrationSettingsKeys.DevSettings, value);
				MaxIntegrationSettings.RaiseMaxIntegrationDevSettingsChanged(value);
			}
		}

		/// <summary>
		/// Static field initializers run before this body, so both sets already exist when
		/// MainExtensions is passed to AllExtensions.AddRange.
		/// </summary>
		static MaxIntegrationSettings()
		{
			HashSet<string> allExtensions = MaxIntegrationSettings.AllExtensions;
			IEnumerable<string> mainExtensions = MaxIntegrationSettings.MainExtensions;
			allExtensions.AddRange(mainExtensions);
		}

		public static void Initialize(ISettingsManager settingsManager, IPluginSettingsProvider pluginSettingsProvider)
		{
			MaxIntegrationSettings.msPluginSettingsProvider = pluginSettingsProvider;
			MaxIntegrationSettings.msPluginSettingsProvider.Initialize("3DsMaxIntegration");
			MaxIntegrationSettings.ExternalMessagesDirectory = settingsManager.IntegrationBufferDirectory;
			MaxIntegrationSettings.ComponentDirectory = settingsManager.PluginsDataDirectory.GetChildDirectoryPath("3DsMaxIntegration");
			// The script installation directory is the component directory itself, so script,
			// manifest and bridge files all sit directly in the component folder.
			MaxIntegrationSettings.ScriptInstallationDirectory = MaxIntegrationSettings.ComponentDirectory;
			MaxIntegrationSettings.WorkingDirectory = MaxIntegrationSettings.ComponentDirectory.GetChildDirectoryPath("working_dir");
			// ScriptInstallationDirectory must be assigned above before these script paths are
			// built from it.
			MaxIntegrationSettings.ConnecterScriptFilePath = MaxIntegrationSettings.ScriptInstallationDirectory.GetFilePath(MaxIntegrationSettings.ConnecterScriptFileName);
			// Places the log under a logs subfolder of the component directory;
			// ResourceInitializer creates that folder from this path's DirectoryPath.
			MaxIntegrationSettings.ConnecterScriptLogFilePath = MaxIntegrationSettings.ComponentDirectory.GetFilePath(new string[]
			{
				"logs",
				"ConnecterMaxScriptLog.txt"
			});
			MaxIntegrationSettings.BridgeScriptFilePath = MaxIntegrationSettings.ScriptInstallationDirectory.GetFilePath(MaxIntegrationSettings.BridgeScriptFileName);
		}
	}
}
