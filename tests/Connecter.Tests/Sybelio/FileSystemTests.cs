using System;
using System.IO;
using System.Linq;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.Sybelio
{
    /// <summary>
    /// sybelio.IO.FileSystem on a folder tree the test makes: copying, moving and enumerating it
    /// with an exclude filter, then the rules the callers rely on.
    /// </summary>
    public class FileSystemTests : IDisposable
    {
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "sybelio-fs-" + Guid.NewGuid().ToString("N"));
        private readonly IFileSystem mFileSystem = new FileSystem();

        public FileSystemTests()
        {
            Directory.CreateDirectory(Path.Combine(mRoot, "src", "sub"));
            Directory.CreateDirectory(Path.Combine(mRoot, "src", "cache"));
            File.WriteAllText(Path.Combine(mRoot, "src", "a.txt"), "a");
            File.WriteAllText(Path.Combine(mRoot, "src", "b.tmp"), "b");
            File.WriteAllText(Path.Combine(mRoot, "src", "sub", "c.txt"), "c");
            File.WriteAllText(Path.Combine(mRoot, "src", "cache", "d.txt"), "d");
        }

        public void Dispose()
        {
            Directory.Delete(mRoot, true);
        }

        private string PathOf(params string[] parts)
        {
            return Path.Combine(new[] { mRoot }.Concat(parts).ToArray());
        }

        [Fact]
        public void A_copied_and_moved_folder_is_enumerated_without_what_the_filter_excludes()
        {
            mFileSystem.CopyDirectory(PathOf("src"), PathOf("copy"), true);
            mFileSystem.MoveDirectory(PathOf("copy"), PathOf("moved"), true);

            Assert.True(mFileSystem.DirectoryExists(PathOf("src")));
            Assert.False(mFileSystem.DirectoryExists(PathOf("copy")));
            Assert.Equal("c", File.ReadAllText(PathOf("moved", "sub", "c.txt")));

            var filter = FilesFilter.FromString(@"*.tmp;cache\");

            // Files are filtered by name only, so the file inside the excluded folder stays.
            var files = mFileSystem.EnumerateFiles(PathOf("moved"), filter, true, SearchOption.AllDirectories)
                .Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(new[] { "a.txt", "c.txt", "d.txt" }, files);

            // Folders are filtered by name, and nothing below an excluded folder is visited.
            var folders = mFileSystem.EnumerateDirectories(PathOf("moved"), filter, SearchOption.AllDirectories)
                .Select(Path.GetFileName).ToArray();
            Assert.Equal(new[] { "sub" }, folders);

            // The same filter as an include filter keeps only what it names.
            var included = mFileSystem.EnumerateFileInfos(PathOf("moved"), filter, false, SearchOption.AllDirectories)
                .Select(f => f.Name).ToArray();
            Assert.Equal(new[] { "b.tmp" }, included);
        }

        [Fact]
        public void Copying_into_a_folder_that_holds_the_name_picks_the_next_free_name()
        {
            Directory.CreateDirectory(PathOf("dest"));
            File.WriteAllText(PathOf("dest", "a.txt"), "old");
            File.WriteAllText(PathOf("dest", "a (1).txt"), "old");

            string newFileName;
            Assert.True(mFileSystem.CopyFile(PathOf("src", "a.txt"), PathOf("dest"), out newFileName));

            Assert.Equal("a (2).txt", newFileName);
            Assert.Equal("a", File.ReadAllText(PathOf("dest", newFileName)));
            Assert.Equal("old", File.ReadAllText(PathOf("dest", "a.txt")));
        }

        [Fact]
        public void Copying_with_a_picked_name_into_a_missing_folder_creates_the_folder()
        {
            string newFileName;
            Assert.True(mFileSystem.CopyFile(PathOf("src", "a.txt"), PathOf("new"), out newFileName));

            Assert.Equal("a", File.ReadAllText(PathOf("new", newFileName)));
        }

        [Fact]
        public void A_batch_copy_lists_the_files_it_could_not_copy_and_copies_the_rest()
        {
            Directory.CreateDirectory(PathOf("dest"));
            File.WriteAllText(PathOf("dest", "a.txt"), "old");

            var failed = mFileSystem.CopyFiles(new[] { PathOf("src", "a.txt"), PathOf("src", "missing.txt"), PathOf("src", "b.tmp") }, PathOf("dest"));

            Assert.Equal(new[] { PathOf("src", "a.txt"), PathOf("src", "missing.txt") }, failed);
            Assert.Equal("old", File.ReadAllText(PathOf("dest", "a.txt")));
            Assert.Equal("b", File.ReadAllText(PathOf("dest", "b.tmp")));
        }

        [Fact]
        public void Copying_to_a_path_in_a_missing_folder_creates_the_folder()
        {
            Assert.True(mFileSystem.CopyFile(PathOf("src", "a.txt"), PathOf("new", "deeper", "a.txt")));

            Assert.True(File.Exists(PathOf("new", "deeper", "a.txt")));
        }

        [Fact]
        public void Copying_over_an_existing_file_throws_unless_overwrite_is_asked()
        {
            File.WriteAllText(PathOf("src", "sub", "a.txt"), "old");

            Assert.Throws<IOException>(() => mFileSystem.CopyFile(PathOf("src", "a.txt"), PathOf("src", "sub", "a.txt")));
            Assert.Equal("old", File.ReadAllText(PathOf("src", "sub", "a.txt")));

            mFileSystem.CopyFile(PathOf("src", "a.txt"), PathOf("src", "sub", "a.txt"), true);
            Assert.Equal("a", File.ReadAllText(PathOf("src", "sub", "a.txt")));
        }

        [Fact]
        public void Deleting_what_is_already_gone_counts_as_deleted()
        {
            Assert.True(mFileSystem.DeleteFile(PathOf("src", "missing.txt")));
            Assert.True(mFileSystem.DeleteDirectory(PathOf("missing")));
            Assert.Empty(mFileSystem.DeleteFiles(new[] { PathOf("src", "a.txt"), PathOf("src", "missing.txt") }, false));
            Assert.False(File.Exists(PathOf("src", "a.txt")));
        }

        [Fact]
        public void A_folder_with_content_is_kept_when_only_an_empty_one_may_be_deleted()
        {
            Assert.False(mFileSystem.DeleteDirectory(PathOf("src", "sub"), false, onlyIfEmpty: true));
            Assert.True(File.Exists(PathOf("src", "sub", "c.txt")));

            Assert.True(mFileSystem.DeleteDirectory(PathOf("src", "sub"), false));
            Assert.False(Directory.Exists(PathOf("src", "sub")));
        }

        [Fact]
        public void A_folder_is_renamed_in_its_parent_but_a_root_cannot_be_renamed()
        {
            mFileSystem.RenameDirectory(PathOf("src", "sub"), "renamed");
            Assert.True(File.Exists(PathOf("src", "renamed", "c.txt")));

            var root = Path.GetPathRoot(mRoot);
            Assert.Throws<InvalidOperationException>(() => mFileSystem.RenameDirectory(root, "x"));
        }

        [Fact]
        public void The_file_identity_has_a_hash_only_when_asked_and_it_follows_the_content()
        {
            var withoutHash = mFileSystem.GetFileIdentity(PathOf("src", "a.txt"));
            var first = mFileSystem.GetFileIdentity(PathOf("src", "a.txt"), true);
            File.WriteAllText(PathOf("src", "a.txt"), "b");
            var second = mFileSystem.GetFileIdentity(PathOf("src", "a.txt"), true);

            Assert.Equal(string.Empty, withoutHash.Hash);
            Assert.Equal(1, first.FileSize);
            Assert.NotEqual(first.Hash, second.Hash);
            Assert.Equal(FileUtils.GenerateMD5Hash(PathOf("src", "b.tmp")), second.Hash);
        }
    }
}
