using Connecter.Cryptography;
using Connecter.IO;
using Xunit;

namespace Connecter.Tests.Core
{
    public class JsonSettingsRoundTripTests
    {
        public class StoredSettings
        {
            public FilePath LastFile { get; set; }
            public FileName DefaultName { get; set; }
            public DirectoryPath LibraryDirectory { get; set; }
            public VersionInfo PluginVersion { get; set; }
            public SHA256Hash PackageHash { get; set; }
            public WebFilePath CatalogueFile { get; set; }
            public FilePath MissingFile { get; set; }
        }

        [Fact]
        public void Settings_with_path_version_and_hash_values_survive_a_json_round_trip()
        {
            var settings = new StoredSettings
            {
                LastFile = FilePath.Create("/library/models/chair.max"),
                DefaultName = FileName.Create("untitled.max"),
                LibraryDirectory = DirectoryPath.Create("/library"),
                PluginVersion = VersionInfo.FromString("3.12.7"),
                PackageHash = SHA256Hash.FromString("9f86d081884c7d659a2feaa0c55ad015a3bf4f1b2b0b822cd15d6c15b0f00a08"),
                CatalogueFile = WebFilePath.Create("catalogues/2024/furniture.pdf"),
                MissingFile = null
            };

            var json = JSONSerializer.Instance.SerializeToString(settings);
            var read = JSONSerializer.Instance.DeserializeFromString<StoredSettings>(json);

            Assert.Equal(settings.LastFile, read.LastFile);
            Assert.Equal("untitled.max", read.DefaultName.Value);
            Assert.Equal(settings.LibraryDirectory.FullPath, read.LibraryDirectory.FullPath);
            Assert.Equal(settings.PluginVersion, read.PluginVersion);
            Assert.Equal(settings.PackageHash, read.PackageHash);
            Assert.Equal(settings.CatalogueFile, read.CatalogueFile);
            Assert.Null(read.MissingFile);
        }

        [Fact]
        public void A_rijndael_encrypted_utf16_setting_reads_back_as_the_stored_text()
        {
            var key = Encryptors.Rijndael.GenerateEncryptionKey();

            // 12 UTF-16 characters fill 24 bytes, so the cipher's last block is padded with zeros.
            var cipherText = Encryptors.Rijndael.EncryptToBase64String("access-token", System.Text.Encoding.Unicode, key);

            Assert.Equal("access-token", Encryptors.Rijndael.DecryptFromBase64String(cipherText, System.Text.Encoding.Unicode, key));
        }

        public class CachedFile
        {
            public sybelio.IO.FileIdentity Identity { get; set; }
        }

        [Fact]
        public void File_identity_survives_a_json_round_trip()
        {
            var file = new CachedFile { Identity = new sybelio.IO.FileIdentity(2048, new System.DateTime(2024, 3, 5, 10, 30, 0, System.DateTimeKind.Utc), "ab12") };

            var json = JSONSerializer.Instance.SerializeToString(file);
            var read = JSONSerializer.Instance.DeserializeFromString<CachedFile>(json);

            Assert.Equal(2048, read.Identity.FileSize);
            Assert.Equal(file.Identity.LastWriteTime, read.Identity.LastWriteTime);
            Assert.Equal("ab12", read.Identity.Hash);
        }
    }
}
