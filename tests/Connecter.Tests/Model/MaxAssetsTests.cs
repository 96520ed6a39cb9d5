using System;
using System.IO;
using System.Threading;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Assets;
using sybelio.IO;
using Sybelio.FileFormats.Max;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Which files referenced by a Max scene are found on disk: at their own path, or beside the
    /// scene when the reference keeps only the file name.
    /// </summary>
    public class MaxAssetsTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "MaxAssets_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        [Fact]
        public void References_AreFoundBesideTheSceneOrAtTheirPath_OthersAreMissing()
        {
            Directory.CreateDirectory(Path.Combine(mDirectory, "maps"));
            var scenePath = Path.Combine(mDirectory, "scene.max");
            File.WriteAllText(scenePath, "");
            File.WriteAllText(Path.Combine(mDirectory, "wood.png"), "");
            File.WriteAllText(Path.Combine(mDirectory, "maps", "stone.png"), "");

            var fileSystem = new FileSystem();
            var references = new[]
            {
                new AssetMetaData(Guid.NewGuid(), "Bitmap", "wood.png"),
                new AssetMetaData(Guid.NewGuid(), "Bitmap", Path.Combine(mDirectory, "maps", "stone.png")),
                new AssetMetaData(Guid.NewGuid(), "Bitmap", Path.Combine(mDirectory, "maps", "gone.png")),
                new AssetMetaData(Guid.NewGuid(), "XRef", Path.Combine(mDirectory, "other.max")),
            };
            var created = MaxAssets.FromFileInfo(FilePath.Create(scenePath), fileSystem.GetFileInfo(scenePath), references);
            Assert.Empty(created.FailedResults);

            var action = new AnalyzeMaxAssetsAction(fileSystem, new AnalyzeMaxAssetsActionParams(created.MaxAssets.AssetsMetadata, CancellationToken.None));
            var stats = action.ExecuteAsync().GetAwaiter().GetResult().AssetsStats;

            Assert.Equal(3, stats.BitmapsCount);
            Assert.Equal(2, stats.FoundBitmapsCount);
            Assert.Equal(1, stats.MissingBitmapsCount);
            Assert.Equal(1, stats.XrefsCount);
        }
    }
}
