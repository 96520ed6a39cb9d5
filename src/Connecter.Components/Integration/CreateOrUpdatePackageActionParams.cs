/*
 * Fixed inputs for CreateOrUpdatePackageAction: the plugin name shown in notifications, the
 * package bytes that are written to disk and read for the manifest, and the target file path.
 */
using Connecter.IO;

namespace Connecter.Components.Integration {
	internal class CreateOrUpdatePackageActionParams {

		public string PluginName { get; private set; }

		public byte[] PackageBytes { get; private set; }

		public FilePath FilePath { get; private set; }

		/// <summary>
		/// When true, content-only updates push no notification; defaults to false.
		/// </summary>
		public bool ShowNotificatonsForOutdatedInsllattionsOnly { get; private set; }

		public CreateOrUpdatePackageActionParams( string pluginName, 
		                                          byte[] packageBytes, 
		                                          FilePath filePath,
		                                          bool showNotificatonsForOutdatedInsllattionsOnly = false )
		{
			PluginName = pluginName;
			PackageBytes = packageBytes;
			FilePath = filePath;
			ShowNotificatonsForOutdatedInsllattionsOnly = showNotificatonsForOutdatedInsllattionsOnly;
		}
	}
}
