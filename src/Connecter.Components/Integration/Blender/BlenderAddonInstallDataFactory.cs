/*
 * Builds the install data for the Blender add-on. It creates a config.json that holds the
 * integration buffer directory, the tags file, the root folders file and the drop file paths. That
 * config is paired with the add-on archive bytes and a version. The version comes from settings
 * when the embedded archive is used, or from the manifest inside a supplied archive.
 */
using System.IO;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Integration;
using Newtonsoft.Json;

namespace Connecter.Components.Integration.Blender
{
	internal class BlenderAddonInstallDataFactory : IPluginInstallDataFactory
	{
		private readonly IIntegrationSettings mIntegrationSettings;

		public BlenderAddonInstallDataFactory(IIntegrationSettings integrationSettings)
		{
			this.mIntegrationSettings = integrationSettings;
		}

		public ConfigFileData CreateConfigFileData()
		{
			var config = new BlenderPluginconfig(mIntegrationSettings.IntegrationBufferDirectory.FullPath, mIntegrationSettings.TagsFilePath.FullPath, mIntegrationSettings.RootFoldersFilePath.FullPath, BlenderIntegrationSettings.DropFilePath.FullPath);
			return new ConfigFileData(FileName.Create("config.json"), JSONSerializer.Instance.SerializeToBytes(config, Formatting.Indented));
		}

		public PluginData CreatePluginDataForCurrentVersion()
		{
			return CreatePluginData(BlenderIntegrationSettings.PluginVersion, Connecter.Integration.Properties.Resources.BlenderPlugin);
		}

		public async Task<PluginData> CreatePluginDataFromPackageArchiveAsync(byte[] archiveFileBytes)
		{
			var manifest = await PluginArchiveReader.GetManifestFromArhiveAsync(archiveFileBytes).ConfigureAwait(false);
			return this.CreatePluginData(manifest.Version, archiveFileBytes);
		}

		/// <summary>
		/// Both public creators end here, so each PluginData gets a freshly built config that
		/// reflects the settings at the time of the call.
		/// </summary>
		private PluginData CreatePluginData(VersionInfo pluginVersion, byte[] pluginArchiveData)
		{
			var config = this.CreateConfigFileData();
			return new PluginData(pluginVersion, pluginArchiveData, config);
		}
	}
}
