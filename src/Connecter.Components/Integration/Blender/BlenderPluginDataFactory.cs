/*
 * Assembles a Blender plugin package from a supplied version and archive plus a generated config
 * file. The config holds integration paths, written as indented JSON under the configured Blender
 * config file name.
 */
using Connecter;
using Connecter.Integration;

namespace Connecter.Components.Integration.Blender
{
	internal class BlenderPluginDataFactory
	{
		private readonly IIntegrationSettings mIntegrationSettings;

		public BlenderPluginDataFactory(IIntegrationSettings integrationSettings)
		{
			mIntegrationSettings = integrationSettings;
		}

		/// <summary>
		/// Settings are read on every call, so each package carries the current paths. The version
		/// and archive bytes go into PluginData unchanged.
		/// </summary>
		public PluginData CreatePluginData(VersionInfo version, byte[] pluginArchiveData)
		{
			var configFileData = CreateConfigFileData();
			return new PluginData(version, pluginArchiveData, configFileData);
		}
		
		private ConfigFileData CreateConfigFileData()
		{
			// Three paths come from the injected integration settings, while the drop file path is
			// read from the static BlenderIntegrationSettings.
			var blenderConfig = new BlenderPluginconfig(
				messagesDirectoryPath: mIntegrationSettings.IntegrationBufferDirectory.FullPath,
				tagsFilePath: mIntegrationSettings.TagsFilePath.FullPath,
				rootFoldersFilePath: mIntegrationSettings.RootFoldersFilePath.FullPath, 
				dropFilePath: BlenderIntegrationSettings.DropFilePath.FullPath
			);

			// Serialization uses indented Newtonsoft formatting, so the config file's bytes are
			// human-readable JSON.
			return new ConfigFileData(
				configFileName: IO.FileName.Create(BlenderIntegrationSettings.ConfigFileName),
				content: JSONSerializer.Instance.SerializeToBytes(blenderConfig, Newtonsoft.Json.Formatting.Indented)
			);
		}
	}
}
