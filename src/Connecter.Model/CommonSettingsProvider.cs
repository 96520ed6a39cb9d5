/*
 * Provides a settings file whose directory and name the caller chooses, created from a small
 * built-in XML template when needed, with settings stored directly under the root element. Each
 * import gets its own instance, so one instance serves one file. Initialize fixes the path and
 * then calls RefreshSettings.
 */
using Connecter.IO;
using sybelio.IO;
using System.ComponentModel.Composition;
using System.IO;
using System.Text;
using System.Xml.Linq;

namespace Connecter.Model
{
   [Export(typeof(ICommonSettingsProvider))]
   [PartCreationPolicy(CreationPolicy.NonShared)]
   internal class CommonSettingsProvider : BaseXmlSettingsProvider, ICommonSettingsProvider
   {
      private const string SettingsFileContent = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<connecter>\t\r\n\t\t<settings></settings>\t\r\n</connecter>";

      public FilePath SettingsFileFullPath
      {
         get { return mSettingsFileFullPath.ToFilePath(); }
      }

      [ImportingConstructor]
      public CommonSettingsProvider(IFileSystem fileSystem)
         : base(fileSystem)
      {
      }

      public void Initialize(DirectoryPath settinsFileDirectoryPath, string fileName)
      {
         // Path.HasExtension decides: "Layout" becomes "Layout.xml", while "Layout.cfg" is kept as
         // given.
         string fileNameWithExtension = Path.HasExtension(fileName) ? fileName : string.Format("{0}.xml", fileName);
         mSettingsFileFullPath = settinsFileDirectoryPath.GetFilePath(fileNameWithExtension).FullPath;
         mIsInitialized = true;

         RefreshSettings();
      }

      protected override XElement GetSettingsNode()
      {
         return mSettingsDocument.Root.Element("settings");
      }

      protected override byte[] GetDefaultSettingsFileBytes()
      {
         return Encoding.ASCII.GetBytes(CommonSettingsProvider.SettingsFileContent);
      }
   }
}
