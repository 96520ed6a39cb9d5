using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.Integration;
using Connecter.Components.Integration.InstallerActions;
using Connecter.IO;
using Moq;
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

        // A plugins folder in which new files cannot be made (a program folder for a user who is
        // not an administrator), so updates there go through the installer tool.
        private class ReadOnlyFolderFileSystem : FileSystem
        {
            private readonly string mFolder;

            public ReadOnlyFolderFileSystem(string folder)
            {
                mFolder = folder;
            }

            protected override FileStream OpenFileStreamCore(string fullPath, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
            {
                if (Path.GetDirectoryName(fullPath) == mFolder)
                    throw new UnauthorizedAccessException();
                return base.OpenFileStreamCore(fullPath, mode, access, share, bufferSize, options);
            }
        }

        // The installations recorded by an update.
        private class RecordedInstallations : IPluginInstallationsProvider
        {
            public readonly System.Collections.Generic.List<PluginInstallationInfo> Added = new System.Collections.Generic.List<PluginInstallationInfo>();

            public void AddOrUpdateInstallation(PluginInstallationInfo installation)
            {
                Added.Add(installation);
            }

            public void RemoveInstallation(PluginInstallationInfo installation)
            {
            }
        }

        private UpdateInstalledPluginsAction CreateUpdate(IFileSystem fileSystem, RecordedInstallations installations, params PluginInstallationInfo[] installed)
        {
            var settings = new Mock<ISettingsManager>();
            settings.Setup(s => s.TemporaryDataDirectory).Returns(DirectoryPath.Create(mRoot));
            var data = new PluginData(new VersionInfo(1, 1, 0), File.ReadAllBytes(CreatePackage().FullPath));
            return new UpdateInstalledPluginsAction(fileSystem, settings.Object, installations,
                new UpdateInstalledPluginsActionParams(installed.Select(i => new PluginUpdateData(i, data)).ToArray(), PluginExtractionOptions.None));
        }

        [Fact]
        public async Task An_update_made_by_the_installer_tool_records_the_plugin_root_folder()
        {
            var folder = CreateFolder("app");
            var root = DirectoryPath.Create(Directory.CreateDirectory(Path.Combine(folder.FullPath, "ConnecterBridge")).FullName);
            File.WriteAllText(Path.Combine(root.FullPath, "bridge.py"), "old");
            var installed = await new PluginDirectoryReader(new FileSystem()).ReadInstallationInfoAsync(root);
            // Stands in for the installer tool: it puts the plugin's folder back.
            PluginInstallerTool.ToolPath = Path.Combine(mRoot, "tool.sh");
            File.WriteAllText(PluginInstallerTool.ToolPath, "#!/bin/sh\nmkdir -p '" + root.FullPath + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + PluginInstallerTool.ToolPath).WaitForExit();
            var installations = new RecordedInstallations();

            var result = await CreateUpdate(new ReadOnlyFolderFileSystem(folder.FullPath), installations, installed).ExecuteAsync();

            Assert.True(result.IsSuccessful);
            Assert.Equal(new[] { root.FullPath }, installations.Added.Select(i => i.PluginRootFolderFullPath.FullPath));
        }

        [Fact]
        public async Task An_update_leaves_a_folder_whose_plugin_is_in_use_and_updates_the_others()
        {
            var installed = new[] { CreateFolder("app2023"), CreateFolder("app2024") }.Select(folder =>
            {
                new PluginExtractor(new FileSystem(), PluginExtractionOptions.None).Extract(CreatePackage(), new[] { folder });
                File.WriteAllText(Path.Combine(folder.FullPath, "ConnecterBridge", "bridge.py"), "old");
                return new PluginDirectoryReader(new FileSystem()).ReadInstallationInfoAsync(folder.GetChildDirectoryPath(DirectoryName.Create("ConnecterBridge"))).Result;
            }).ToArray();

            PluginInstallerResult result;
            // The host program of 2023 is running and holds its plugin open.
            using (File.Open(Path.Combine(mRoot, "app2023", "ConnecterBridge", "bridge.py"), FileMode.Open, FileAccess.Read, FileShare.Read))
                result = await CreateUpdate(new FileSystem(), new RecordedInstallations(), installed).ExecuteAsync();

            Assert.True(result.IsSuccessful);
            Assert.Equal(new[] { PluginInstallStatus.CannotAccessFiles, PluginInstallStatus.Successful }, result.PluginInstallResults.Select(r => r.Status).ToArray());
            Assert.Equal("old", File.ReadAllText(Path.Combine(mRoot, "app2023", "ConnecterBridge", "bridge.py")));
            Assert.Equal("print('bridge')", File.ReadAllText(Path.Combine(mRoot, "app2024", "ConnecterBridge", "bridge.py")));
        }
    }
}
