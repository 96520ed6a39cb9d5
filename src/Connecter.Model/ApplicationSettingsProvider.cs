/*
 * Locates the application-wide settings file appsettings.xml in a given data directory and uses a
 * built-in resource as its default content. It hands the base provider the document's fileVersion
 * node plus an ordered list of upgrade steps through GetDocumentUpdateData. Each step is a nested
 * class that reports its target version and rewrites the XDocument in place. The 1.2 step strips
 * certain entries from the ignored-folder list, and the 1.3 step inverts the stored sort direction
 * of the last active sorter. Initialize sets the file path and then calls RefreshSettings.
 */
using sybelio.IO;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace Connecter.Model
{
   /// <summary>
   /// ApplicationSettings was only supporting versions from 1 to 1.1
   /// 
   /// So this class enables to:
   ///  - Apply to new version of ApplicationSettings document (versions from 1.2+)
   ///  - Apply multiple versions upon each other (i.e from 1.1 to 1.2 AND from 1.2 to 1.3 for instance)
   /// </summary>
   [Export(typeof(IApplicationSettingsProvider))]
   [PartCreationPolicy(CreationPolicy.Shared)]
   internal class ApplicationSettingsProvider : BaseXmlSettingsProvider, IApplicationSettingsProvider
   {
      private const string mSettingsFileName = "appsettings.xml";

      [ImportingConstructor]
      public ApplicationSettingsProvider(sybelio.IO.IFileSystem fileSystem)
         : base(fileSystem)
      {
      }

      public void Initialize(string applicationDataDir)
      {
         // The file sits directly in the given directory, so D:\Data becomes
         // D:\Data\appsettings.xml.
         mSettingsFileFullPath = Path.Combine(applicationDataDir, mSettingsFileName);
         mIsInitialized = true;

         RefreshSettings();
      }

      protected override XElement GetSettingsNode()
      {
         // Element returns null for a missing child, so a document without root > connecter >
         // settings makes this chain throw NullReferenceException.
         return mSettingsDocument.Root.Element("connecter").Element("settings");
      }

      private XElement GetVersionNode()
      {
         return mSettingsDocument.Root.Element("connecter").Element("fileVersion");
      }

      protected override byte[] GetDefaultSettingsFileBytes()
      {
         return Properties.Resources.default_application_settings;
      }

      protected override SettingsDocumentUpdateData GetDocumentUpdateData()
      {
         return new SettingsDocumentUpdateData(GetVersionNode(), GetUpdates());
      }

      private IEnumerable<ISettingsDocumentUpdate> GetUpdates()
      {
         // Listed in ascending Version order, 1.2 before 1.3.
         return new ISettingsDocumentUpdate[] { new ToVer_1_2_SettingsDocumentUpdate_RemoveWipAndWorkFromIgnoredFolders(), 
                                                new ToVer_1_3_SettingsDocumentUpdate_FixByInvertingLastActiveSorterIsDescendingPropety() };
      }

      private class ToVer_1_2_SettingsDocumentUpdate_RemoveWipAndWorkFromIgnoredFolders: ISettingsDocumentUpdate
      {
         public double Version
         {
            get { return 1.2; }
         }

         public void Apply(XDocument doc)
         {
            XElement folders = doc.Root
                      .Element("connecter")
                      .Element("settings")
                      .Descendants("setting")
                      .FirstOrDefault(n => (int)n.Attribute("key") == SettingsKeys.GlobalFolderNamesIgnoreList);

            if (folders != null)
            {
               // Replace is case-sensitive and matches the trailing backslash and semicolon, so
               // "bin\;wip\;Work\;" becomes "bin\;Work\;".
               var updatedFolders = folders.Value.Replace(@"wip\;", string.Empty).Replace(@"work\;", string.Empty).Replace(@"WIP\;", string.Empty).Replace(@"WORK\;", string.Empty);
               folders.Value = updatedFolders;
            }
         }
      }

      private class ToVer_1_3_SettingsDocumentUpdate_FixByInvertingLastActiveSorterIsDescendingPropety: ISettingsDocumentUpdate
      {
         public double Version
         {
            get { return 1.3; }
         }

         public void Apply(XDocument doc)
         {
            // Any failure here, such as a setting without a key attribute or a value that is not
            // valid JSON, is swallowed and leaves the node as it was.
            try
            {
               XElement lastActiveSorterNode = doc.Root
                        .Element("connecter")
                        .Element("settings")
                        .Descendants("setting")
                        .FirstOrDefault(n => (int)n.Attribute("key") == SettingsKeys.LastActiveSorter);

               if (lastActiveSorterNode != null)
                  {
                     LastActiveSorterSetting original = JSONSerializer.Instance.DeserializeFromString<LastActiveSorterSetting>(lastActiveSorterNode.Value);
                     // DisplayName is kept and only IsDescending is inverted, so a stored true is
                     // written back as false.
                     LastActiveSorterSetting fixedVersion = new LastActiveSorterSetting(original.DisplayName, !original.IsDescending);
                     lastActiveSorterNode.Value = JSONSerializer.Instance.SerializeToString(fixedVersion);
                  }
             }
             catch (Exception)
             {
                //Fail silently
             }
         }
      }
   }
}
