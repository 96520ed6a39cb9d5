/*
 * Keeps one settings file per named component under the settings manager's components data
 * directory, created from a template whose component element carries an empty name. When the base
 * class reports that the default file was extracted, the component name is written into that
 * element and the document is saved at once.
 */
using Connecter.IO;
using sybelio.IO;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Connecter.Model
{
   [Export(typeof(IComponentSettingsProvider))]
   [PartCreationPolicy(CreationPolicy.NonShared)]
   internal class ComponentSettingsProvider : BaseXmlSettingsProvider, IComponentSettingsProvider
   {
      private const string SettingsFileContent = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<connecter>\r\n\t<component name=\"\">\r\n\t\t<settings></settings>\r\n\t</component>\r\n</connecter>";

      private readonly ISettingsManager mSettingsManager;
      private string mComponentName;
      
      [ImportingConstructor]
      public ComponentSettingsProvider(IFileSystem fileSystem, ISettingsManager settingsManager)
         : base(fileSystem)
      {
         mSettingsManager = settingsManager;
      }

      public void Initialize(string componentName)
      {
         // Assigned before RefreshSettings so the name is already set if OnSettingsFileExtracted
         // runs during the refresh.
         mComponentName = componentName;
         string fileName = string.Format("{0}Settings.xml", componentName);
         // For component "Viewer" the path is <ComponentsDataDirectory>\Viewer\ViewerSettings.xml.
         mSettingsFileFullPath = Path.Combine(mSettingsManager.ComponentsDataDirectory.FullPath, componentName, fileName);
         mIsInitialized = true;

         RefreshSettings();
      }

      protected override XElement GetSettingsNode()
      {
         return mSettingsDocument.Root.Element("component").Element("settings");
      }

      protected override byte[] GetDefaultSettingsFileBytes()
      {
         return Encoding.ASCII.GetBytes(ComponentSettingsProvider.SettingsFileContent);
      }

      protected override void OnSettingsFileExtracted()
      {
         base.OnSettingsFileExtracted();
         SetComponentName();
      }

      private void SetComponentName()
      {
         mSettingsDocument.Root.Element("component").Attribute("name").Value = mComponentName;
         Save();
      }
   }
}
