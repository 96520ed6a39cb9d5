using System;
using System.IO;
using System.Linq;
using System.Text;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;
using Connecter.Teamwork.Components.VersionControlSystem;
using Connecter.Teamwork.Components.VersionControlSystem.InFolder;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// Version contents kept by the folder storage provider, one folder per asset.
    /// </summary>
    public class VersionControlStorageTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "vcs-storage-tests-" + Guid.NewGuid().ToString("N"));

        public VersionControlStorageTests()
        {
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private class RecordingProgress : IProgress<StoreFileContentProgressData>
        {
            public StoreFileContentProgressData Last;
            public void Report(StoreFileContentProgressData value) { Last = value; }
        }

        [Fact]
        public void AVersionIsStoredCompressedReadBackCopiedToAVariantAndRemovedWithItsAsset()
        {
            var provider = new InFolderStorageProvider(new FileSystem(), new StoragePathProvider(PerAssetStorageSchema.Instance), DirectoryPath.Create(mRoot));
            var asset = Guid.NewGuid();
            var variant = Guid.NewGuid();
            var content = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("chair mesh ", 200)));
            var hash = SHA256Hash.FromString("4f1a2b");
            var progress = new RecordingProgress();

            provider.StoreContentAsync(ItemContentData.InRootFolder(asset, hash, ContentStorageOptions.Compressed), new MemoryStream(content), progress).Wait();

            string storedFile = Path.Combine(mRoot, asset.ToString(), hash.ToString());
            Assert.True(File.Exists(storedFile));
            Assert.True(new FileInfo(storedFile).Length < content.Length);
            Assert.Equal(content.Length, progress.Last.TotalSize);
            Assert.True(provider.IsContentAvailableAsync(asset, hash, StorageLocation.RootFolder).Result);
            Assert.Equal(content, provider.GetContentAsync(ItemContentData.InRootFolder(asset, hash, ContentStorageOptions.Compressed)).Result.FileContent);

            provider.CopyContentAsync(asset, CopyContentSource.InRootFolder(hash), StorageLocation.Subfolder(variant)).Wait();
            Assert.Equal(content, provider.GetContentAsync(ItemContentData.InSubfolder(asset, hash, ContentStorageOptions.Compressed, variant)).Result.FileContent);

            provider.DeleteAllStoredContentForItemAsync(asset).Wait();
            Assert.False(provider.IsContentAvailableAsync(asset, hash, StorageLocation.Subfolder(variant)).Result);
            Assert.False(provider.GetContentAsync(ItemContentData.InRootFolder(asset, hash, ContentStorageOptions.Compressed)).Result.IsSuccessful);
        }
    }
}
