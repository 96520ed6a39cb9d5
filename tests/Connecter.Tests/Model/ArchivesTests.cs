using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Connecter.IO;
using Connecter.Model.Archives;
using Connecter.Services;
using Moq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Model
{
    /// <summary>
    /// Extracting chosen entries of a zipped asset through the archives service.
    /// </summary>
    public class ArchivesTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "Archives_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        [Fact]
        public void ChosenEntries_AreExtracted_AndAnExistingFileIsKept()
        {
            Directory.CreateDirectory(mDirectory);
            var zipPath = Path.Combine(mDirectory, "asset.zip");
            using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(archive.CreateEntry("readme.txt").Open())) w.Write("readme");
                using (var w = new StreamWriter(archive.CreateEntry("maps/wood.txt").Open())) w.Write("new wood");
            }
            var target = Path.Combine(mDirectory, "out");
            Directory.CreateDirectory(Path.Combine(target, "maps"));
            File.WriteAllText(Path.Combine(target, "maps", "wood.txt"), "old wood");

            var notifications = new List<IPopupNotification>();
            var queue = new Mock<IPopupNotificationsQueue>();
            queue.Setup(q => q.PushNotification(It.IsAny<IPopupNotification>())).Callback<IPopupNotification>(notifications.Add);
            var service = new ArchivesApplicationService(new FileSystem(), null, null, null, queue.Object);

            var entries = new ArchiveEntriesList(FilePath.Create(zipPath), new[] { "maps/wood.txt" });
            service.ExtractAsync(entries, DirectoryPath.Create(target), ExtractArchiveOptions.None).GetAwaiter().GetResult();

            Assert.False(File.Exists(Path.Combine(target, "readme.txt")));
            Assert.Equal("old wood", File.ReadAllText(Path.Combine(target, "maps", "wood.txt")));
            var written = Directory.GetFiles(Path.Combine(target, "maps"));
            Assert.Equal(2, written.Length);
            Assert.Equal("Assets extracted successfully", Assert.Single(notifications).Message);
        }
    }
}
