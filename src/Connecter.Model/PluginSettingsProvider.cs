/*
 * Keeps one plugin's settings in its own XML file under the plugins data directory. Initialize
 * stores the plugin name, builds the file path and then calls the base class's RefreshSettings.
 * When the base class extracts the default_plugin_settings resource as a new file,
 * OnSettingsFileExtracted writes the plugin name into the pluginAssembly element. Settings are
 * then read from that element's settings child.
 */
using Connecter.Extensibility;
using sybelio.IO;
using System.ComponentModel.Composition;
using System.Xml.Linq;

namespace Connecter.Model
{
   /// <summary>
   /// NonShared gives each import its own instance, so each plugin's provider needs its own
   /// Initialize call.
   /// </summary>
   [Export(typeof(IPluginSettingsProvider))]
   [PartCreationPolicy(CreationPolicy.NonShared)]
   internal class PluginSettingsProvider : BaseXmlSettingsProvider, IPluginSettingsProvider
   {
      private readonly ISettingsManager mSettingsManager;
      private string mPluginName;

      [ImportingConstructor]
      public PluginSettingsProvider(IFileSystem fileSystem, ISettingsManager settingsManager)
         : base(fileSystem)
      {
         mSettingsManager = settingsManager;
      }

      /// <summary>
      /// The file lives at PluginsDataDirectory\&lt;name&gt;\&lt;name&gt;Settings.xml.
      /// </summary>
      public void Initialize(string pluginName)
      {
         mPluginName = pluginName;
         string fileName = string.Format("{0}Settings.xml", pluginName);
         mSettingsFileFullPath = mSettingsManager.PluginsDataDirectory.GetFilePath( pluginName, fileName).FullPath;
         mIsInitialized = true;

         RefreshSettings();
      }

      /// <summary>
      /// This path must match the structure of the default_plugin_settings resource.
      /// </summary>
      protected override XElement GetSettingsNode()
      {
         return mSettingsDocument.Root
            .Element("connecter")
            .Element("pluginAssembly")
            .Element("settings");
      }

      protected override byte[] GetDefaultSettingsFileBytes()
      {
         return Properties.Resources.default_plugin_settings;
      }

      /// <summary>
      /// The plugin name is written into a freshly extracted default file and saved straight away.
      /// </summary>
      protected override void OnSettingsFileExtracted()
      {
         base.OnSettingsFileExtracted();
         SetPluginName();
      }

      private void SetPluginName()
      {
         // The document must contain connecter/pluginAssembly with a name attribute, or this chain
         // throws NullReferenceException.
         mSettingsDocument
            .Root
            .Element("connecter")
            .Element("pluginAssembly")
            .Attribute("name").Value = mPluginName;
         Save();
      }
   }
}
