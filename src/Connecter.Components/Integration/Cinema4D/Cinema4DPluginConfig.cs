/*
 * Shape of the Cinema 4D plugin's JSON config: full paths to the tags file, the root folders file,
 * the settings document and the message directory.
 */
namespace Connecter.Components.Integration.Cinema4D {
  internal class Cinema4DPluginConfig {
    public string TagsFilePath { get; set; }
    public string RootFoldersFilePath { get; set; }
    public string SettingsFilePath { get; set; }
    public string MessagesDirectoryPath { get; set; }

    public Cinema4DPluginConfig() {
    }

    /// <summary>
    /// The parameter order differs from the property order: the message directory comes first.
    /// </summary>
    public Cinema4DPluginConfig(string messagesDirectoryPath, string tagsFilePath, string rootFoldersFilePath, string settingsFilePath) {
      MessagesDirectoryPath = messagesDirectoryPath;
      RootFoldersFilePath = rootFoldersFilePath;
      TagsFilePath = tagsFilePath;
      SettingsFilePath = settingsFilePath;
    }
  }
}
