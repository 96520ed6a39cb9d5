using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Connecter.Components.Integration;
using Connecter.IO;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Components
{
    // A host program's plug-in package unpacked into each of its plug-ins folders, as the
    // installer does when the folders are writable.
    public class PluginExtractionTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "ctools-plugin-" + Guid.NewGuid().ToString("N"));

        public PluginExtractionTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private FilePath CreatePackage()
        {
            // A new name each time: the extractor deletes its package in the background.
            string packagePath = Path.Combine(mRoot, Guid.NewGuid().ToString("N") + ".zip");
            using (var archive = ZipFile.Open(packagePath, ZipArchiveMode.Create))
            {
                using (var writer = new StreamWriter(archive.CreateEntry("ConnecterBridge/bridge.py").Open()))
                    writer.Write("print('bridge')");
                using (var writer = new StreamWriter(archive.CreateEntry("ConnecterBridge/icons/readme.txt").Open()))
                    writer.Write("icons");
            }

            return FilePath.Create(packagePath);
        }

        private DirectoryPath CreateFolder(string name)
        {
            return DirectoryPath.Create(Directory.CreateDirectory(Path.Combine(mRoot, name)).FullName);
        }

        [Fact]
        public void Package_is_unpacked_into_every_plugins_folder_and_its_root_folders_reported()
        {
            var first = CreateFolder("app2023");
            var second = CreateFolder("app2024");

            var result = new PluginExtractor(new FileSystem(), PluginExtractionOptions.None).Extract(CreatePackage(), new[] { first, second });

            Assert.True(result.IsSuccessful);
            Assert.Equal(new[] { "ConnecterBridge", "ConnecterBridge" }, result.PluginRootFolderPaths.Select(p => p.Name.Value));
            Assert.Equal("print('bridge')", File.ReadAllText(Path.Combine(first.FullPath, "ConnecterBridge", "bridge.py")));
            Assert.True(File.Exists(Path.Combine(second.FullPath, "ConnecterBridge", "icons", "readme.txt")));
        }

        [Fact]
        public void An_installed_file_is_replaced_only_when_overwriting_is_asked_for()
        {
            var folder = CreateFolder("app");
            string installed = Path.Combine(folder.FullPath, "ConnecterBridge", "bridge.py");
            Directory.CreateDirectory(Path.GetDirectoryName(installed));
            File.WriteAllText(installed, "old");

            Assert.ThrowsAny<IOException>(() => new PluginExtractor(new FileSystem(), PluginExtractionOptions.None).Extract(CreatePackage(), new[] { folder }));
            Assert.Equal("old", File.ReadAllText(installed));

            new PluginExtractor(new FileSystem(), PluginExtractionOptions.OverwriteExisingFiles).Extract(CreatePackage(), new[] { folder });
            Assert.Equal("print('bridge')", File.ReadAllText(installed));
        }
    }
}
