using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.Integration;
using Connecter.Components.Integration.Blender;
using Connecter.Integration;
using Connecter.IO;
using Moq;
using Newtonsoft.Json.Linq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    // The Blender add-on as the Blender installer keeps and extracts it for the user: its package
    // replaced by a newer one, and the add-on archive repacked with a config.json in its root
    // folder that tells the add-on where this program's message folder, tags and root-folders files
    // and the drop file are. (One class: the Blender settings are static.)
    public class IntegrationBlenderAddonTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "integ-blender-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        [Fact]
        public void The_extracted_addon_carries_a_config_naming_the_integration_files_and_the_drop_file()
        {
            string addonsFolder = Directory.CreateDirectory(Path.Combine(mRoot, "Blender config", "scripts", "addons")).FullName;
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(s => s.ComponentsDataDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "components")));
            BlenderIntegrationSettings.Initialize(settingsManager.Object);
            var integration = new Mock<IIntegrationSettings>();
            integration.Setup(s => s.IntegrationBufferDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "buffer")));
            integration.Setup(s => s.TagsFilePath).Returns(FilePath.Create(Path.Combine(mRoot, "tags.json")));
            integration.Setup(s => s.RootFoldersFilePath).Returns(FilePath.Create(Path.Combine(mRoot, "roots.json")));

            byte[] addonArchive;
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(archive.CreateEntry("connecter_addon/__init__.py").Open()))
                    writer.Write("bl_info = {}");
                addonArchive = stream.ToArray();
            }

            PluginData data = new BlenderPluginDataFactory(integration.Object).CreatePluginData(new VersionInfo(1, 2, 3), addonArchive);
            FilePath package = DirectoryPath.Create(addonsFolder).GetFilePath(string.Format("BlenderPlugin_{0}.zip", data.Version));
            new PluginPackageBuilder(new FileSystem()).Build(package, data.PluginArchiveData, data.ConfigFileData);

            using (var archive = ZipFile.OpenRead(package.FullPath))
            {
                Assert.Equal(new[] { "connecter_addon/__init__.py", "connecter_addon/config.json" },
                    archive.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n));
                JObject config;
                using (var reader = new StreamReader(archive.Entries.First(e => e.Name == "config.json").Open()))
                    config = JObject.Parse(reader.ReadToEnd());
                Assert.Equal(Path.Combine(mRoot, "buffer"), (string)config["MessagesDirectoryPath"]);
                Assert.Equal(Path.Combine(mRoot, "tags.json"), (string)config["TagsFilePath"]);
                Assert.Equal(Path.Combine(mRoot, "roots.json"), (string)config["RootFoldersFilePath"]);
                Assert.Equal(Path.Combine(mRoot, "components", "BlenderIntegration", BlenderIntegrationSettings.DropFileName), (string)config["DropFilePath"]);
            }
            // Only the package is left beside it: the repacking folder is removed.
            Assert.Equal(new[] { package.FullPath }, Directory.GetFileSystemEntries(addonsFolder));
        }

        private static byte[] AddonPackage(VersionInfo version)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    using (var writer = new StreamWriter(archive.CreateEntry("connecter_addon/__init__.py").Open()))
                        writer.Write("bl_info = {}");
                    using (var entry = archive.CreateEntry("connecter_addon/manifest.json").Open())
                    {
                        byte[] manifest = JSONSerializer.Instance.SerializeToBytes(new PackageManifest(version), Newtonsoft.Json.Formatting.None);
                        entry.Write(manifest, 0, manifest.Length);
                    }
                }
                return stream.ToArray();
            }
        }

        [Fact]
        public async Task A_newer_addon_package_replaces_the_kept_one_records_its_version_and_offers_the_update()
        {
            var settingsManager = new Mock<ISettingsManager>();
            settingsManager.Setup(s => s.ComponentsDataDirectory).Returns(DirectoryPath.Create(Path.Combine(mRoot, "components")));
            BlenderIntegrationSettings.Initialize(settingsManager.Object);
            Directory.CreateDirectory(BlenderIntegrationSettings.ComponentRootDirectory.FullPath);
            File.WriteAllBytes(BlenderIntegrationSettings.PackageFilePath.FullPath, AddonPackage(new VersionInfo(1, 0, 0)));
            string stored = "1.0.0";
            var componentSettings = new Mock<IComponentSettingsProvider>();
            componentSettings.Setup(p => p.TryGetStringValue(3)).Returns(() => stored);
            componentSettings.Setup(p => p.SetStringValue(3, It.IsAny<string>())).Callback((ushort k, string v) => stored = v);
            var notifications = new Mock<INotificationsQueue>();
            // Only the package update runs: no dialog, clipboard or folder browser is reached.
            var installer = new BlenderIntegrationPluginInstaller(new FileSystem(), null, null, null, new Mock<IIntegrationSettings>().Object,
                notifications.Object, new BlenderComponentSettingsProvider(componentSettings.Object));

            byte[] newer = AddonPackage(new VersionInfo(1, 1, 0));
            await installer.UpdatePackageAsync(newer);

            Assert.Equal(newer, File.ReadAllBytes(BlenderIntegrationSettings.PackageFilePath.FullPath));
            Assert.Equal(new VersionInfo(1, 1, 0).ToString(), stored);
            Assert.Equal(new VersionInfo(1, 1, 0), installer.Packages.Single().Version);
            notifications.Verify(n => n.PushNotification(It.IsAny<INotification>()), Times.Once());

            // The same package again changes nothing and offers nothing.
            await installer.UpdatePackageAsync(newer);
            notifications.Verify(n => n.PushNotification(It.IsAny<INotification>()), Times.Once());
        }
    }
}
