using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Core
{
    public class ExtractZipWithPolicyTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "core-zip-" + Guid.NewGuid().ToString("N"));
        private readonly IFileSystem mFileSystem = new FileSystem();

        public ExtractZipWithPolicyTests()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "target"));
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private string CreateZip(params string[] entryNamesAndContents)
        {
            var zipPath = Path.Combine(mRoot, "archive.zip");
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                for (int i = 0; i < entryNamesAndContents.Length; i += 2)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(entryNamesAndContents[i]).Open(), Encoding.UTF8))
                        writer.Write(entryNamesAndContents[i + 1]);
                }
            }
            return zipPath;
        }

        private Task ExtractAsync(string zipPath, ConflictingFilesAction action, ExtractArchiveOptions options)
        {
            var prms = new ExtractZipToDirectoryWithPolicyActionParams(
                FilePath.Create(zipPath), DirectoryPath.Create(Path.Combine(mRoot, "target")),
                AlwaysPassesZipEntriesFilter.Instance, new ConflictingFilesPolicy(action), options);
            return new ExtractZipToDirectoryWithPolicyAction(mFileSystem, prms).ExecuteAsync();
        }

        [Fact]
        public async Task Create_new_file_policy_keeps_the_existing_file_and_writes_beside_it()
        {
            File.WriteAllText(Path.Combine(mRoot, "target", "chair.max"), "old");
            var zip = CreateZip("models/chair.max", "new", "models/table.max", "table");

            await ExtractAsync(zip, ConflictingFilesAction.CreateNewFile, ExtractArchiveOptions.ExtractToRootDirectory);

            Assert.Equal("old", File.ReadAllText(Path.Combine(mRoot, "target", "chair.max")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(mRoot, "target", "chair (1).max")));
            Assert.Equal("table", File.ReadAllText(Path.Combine(mRoot, "target", "table.max")));
        }

        [Fact]
        public async Task Folders_are_kept_without_the_flatten_option()
        {
            var zip = CreateZip("models/chairs/chair.max", "c");

            await ExtractAsync(zip, ConflictingFilesAction.Overwrite, ExtractArchiveOptions.None);

            Assert.Equal("c", File.ReadAllText(Path.Combine(mRoot, "target", "models", "chairs", "chair.max")));
        }

        [Fact]
        public async Task An_entry_pointing_outside_the_target_aborts_the_extraction()
        {
            var zip = CreateZip("../escaped.txt", "x");

            await Assert.ThrowsAsync<InvalidDataException>(() => ExtractAsync(zip, ConflictingFilesAction.Overwrite, ExtractArchiveOptions.None));

            Assert.False(File.Exists(Path.Combine(mRoot, "escaped.txt")));
        }
    }
}
