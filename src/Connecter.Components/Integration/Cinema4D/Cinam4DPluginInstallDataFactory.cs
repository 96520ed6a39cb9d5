/*
 * Builds the data for installing the Cinema 4D plugin. It pairs the plugin archive bytes with a
 * config.json file placed in a "res" subfolder. The config file is indented JSON holding full
 * paths taken from the integration settings.
 */
using Connecter.IO;
using Connecter.Integration;
using Newtonsoft.Json;

namespace Connecter.Components.Integration.Cinema4D {
  internal class Cinam4DPluginInstallDataFactory {
    private const string ConfigFileName = "config.json";
    private const string ConfigFileSubfolderName = "res";
    private readonly IIntegrationSettings mIntegrationSettings;

    public Cinam4DPluginInstallDataFactory(IIntegrationSettings integrationSettings) {
      mIntegrationSettings = integrationSettings;
    }

    public PluginData CreatePluginData(VersionInfo version, byte[] pluginArchiveData) {
      // The integration buffer directory becomes the config's MessagesDirectoryPath, which the
      // constructor takes as its first argument.
      var pluginConfig = new Cinema4DPluginConfig(mIntegrationSettings.IntegrationBufferDirectory.FullPath, mIntegrationSettings.TagsFilePath.FullPath,
          mIntegrationSettings.RootFoldersFilePath.FullPath, mIntegrationSettings.SettingsDocumentFilePath.FullPath);
      var configFileData = new ConfigFileData(FileName.Create(ConfigFileName), JSONSerializer.Instance.SerializeToBytes(pluginConfig, Formatting.Indented),
          DirectoryName.Create(ConfigFileSubfolderName));
      return new PluginData(version, pluginArchiveData, configFileData);
    }
  }
}
