using System;
using System.Collections.Concurrent;
using System.IO;
using Connecter.IO;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Core
{
    /// <summary>
    /// The watcher the listener factory (the IFileSystemEventListenerFactory FileSystemMonitor
    /// imports) puts on each drive root, and whose events the factory hands to the listeners of
    /// the folders below it. Under Mono on Linux that root is "/", whose /proc cannot be walked
    /// by a recursive FileSystemWatcher, so here the watcher is put on a temp folder. It is
    /// internal to Core, so it is found by name.
    /// </summary>
    public class FileSystemListenerTests : IDisposable
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private readonly string mFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "fsmon-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly BlockingCollection<FileSystemChangedEventArgs> mCreated = new BlockingCollection<FileSystemChangedEventArgs>();
        private readonly BlockingCollection<FileSystemItemChangedEventArgs> mChanged = new BlockingCollection<FileSystemItemChangedEventArgs>();
        private readonly IFileSystemWatcher mWatcher;

        public FileSystemListenerTests()
        {
            var watcherType = typeof(IFileSystemEventListenerFactory).Assembly.GetType("Connecter.IO.FileSystemWatcherEx", true);
            mWatcher = (IFileSystemWatcher)Activator.CreateInstance(watcherType, new FileSystem(), mFolder, true);
            mWatcher.ItemCreated += (sender, args) => mCreated.Add(args);
            mWatcher.ItemChanged += (sender, args) => mChanged.Add(args);
            mWatcher.Start();
        }

        public void Dispose()
        {
            mWatcher.Dispose();
            Directory.Delete(mFolder, true);
        }

        [Fact]
        public void A_created_folder_and_file_are_each_reported_once_with_their_type()
        {
            var subfolder = Directory.CreateDirectory(Path.Combine(mFolder, "sub")).FullName;
            FileSystemChangedEventArgs args;
            Assert.True(mCreated.TryTake(out args, Timeout), "no created event for the folder");
            Assert.Equal(FileSystemItemType.Folder, args.ItemType);
            Assert.Equal(subfolder, args.ItemFullPath);

            var file = Path.Combine(mFolder, "a.txt");
            File.WriteAllText(file, "a");

            Assert.True(mCreated.TryTake(out args, Timeout), "no created event for the file");
            Assert.Equal(FileSystemEvents.Created, args.EventType);
            Assert.Equal(FileSystemItemType.File, args.ItemType);
            Assert.Equal(file, args.ItemFullPath);
            Assert.False(mCreated.TryTake(out args, TimeSpan.FromMilliseconds(200)), "created reported twice");
        }

        /// <summary>
        /// FileSystemMonitor reads LastWriteTime changes as file or folder changes by ItemType,
        /// which the last-write watcher looks up on disk.
        /// </summary>
        [Fact]
        public void A_last_write_change_is_reported_with_the_item_type_found_on_disk_and_the_item_name()
        {
            // Both are made right in the watched folder: a new subfolder is watched only some time
            // after its creation.
            var subfolder = Directory.CreateDirectory(Path.Combine(mFolder, "sub")).FullName;
            var file = Path.Combine(mFolder, "x.txt");
            File.WriteAllText(file, "x");

            var args = TakeLastWriteChange(file);
            Assert.Equal(FileSystemItemType.File, args.ItemType);
            Assert.Equal("x.txt", args.ItemName);

            Directory.SetLastWriteTime(subfolder, DateTime.Now.AddDays(-1));
            Assert.Equal(FileSystemItemType.Folder, TakeLastWriteChange(subfolder).ItemType);
        }

        private FileSystemItemChangedEventArgs TakeLastWriteChange(string path)
        {
            FileSystemItemChangedEventArgs args;
            do
            {
                Assert.True(mChanged.TryTake(out args, Timeout), "no last-write change for " + path);
            }
            while (args.ItemChangeType != FileSystemItemChangeType.LastWriteTime || args.ItemFullPath != path);
            return args;
        }
    }
}
