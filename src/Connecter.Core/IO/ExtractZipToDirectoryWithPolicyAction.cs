/*
 * Extracts a zip archive into a destination directory, using an entry filter and a policy for
 * files that already exist. ExecuteAsync runs the work on the thread pool, creates the
 * destination, then walks the entries that pass the filter in archive order: directory entries
 * become directories and file entries go through ExtractFileAsync. Every entry's relative path
 * comes from GetEntrySubPath, which can flatten it to the bare name and throws if the path is
 * rooted or has a ".." segment. When the policy answers Stop the loop ends, and entries already
 * written stay on disk.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using sybelio.IO;

namespace Connecter.IO
{
    public class ExtractZipToDirectoryWithPolicyAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ExtractZipToDirectoryWithPolicyActionParams mParams;

        public ExtractZipToDirectoryWithPolicyAction(IFileSystem fileSystem, ExtractZipToDirectoryWithPolicyActionParams prms)
        {
            mFileSystem = fileSystem;
            mParams = prms;
        }

        public Task ExecuteAsync()
        {
            return Task.Run(async () =>
            {
                mFileSystem.CreateDirectoryIfNotExists(mParams.DirectoryPath);

                await
                    mFileSystem.OpenZipArchiveForReadingAsync(mParams.FilePath, async zipArchive =>
                    {
                        // The filter is checked lazily, one entry at a time. An entry that is
                        // neither a directory nor a file by IsDirectory and IsFile is passed over.
                        foreach (var entry in zipArchive.Entries.Where(e => OnFilterEntry(e)))
                        {
                            if (entry.IsDirectory())
                            {
                                CreateDirectory(entry);
                            }
                            else if (entry.IsFile())
                            {
                                var conflictingFilesAction = await ExtractFileAsync(entry).ConfigureAwait(false);
                                // Only Stop ends the whole extraction; SkipFile just moves on to
                                // the next entry.
                                if (conflictingFilesAction == ConflictingFilesAction.Stop) break;
                            }
                        }
                    }).ConfigureAwait(false);
            });
        }

        private void CreateDirectory(ZipArchiveEntry entry)
        {
            var entrySubPath = GetEntrySubPath(entry);
            var directoryPath = mParams.DirectoryPath.GetChildDirectoryPath(entrySubPath);

            mFileSystem.CreateDirectoryIfNotExists(directoryPath);
        }

        private async Task<ConflictingFilesAction> ExtractFileAsync(ZipArchiveEntry entry)
        {
            var entrySubPath = GetEntrySubPath(entry);
            var requestedFilePath = mParams.DirectoryPath.GetFilePath(entrySubPath);

            // The policy is asked only on a real conflict, so a path with no existing file is
            // simply written as if overwriting.
            var conflictingFilesAction = ConflictingFilesAction.Overwrite;
            if (mFileSystem.FileExists(requestedFilePath))
            {
                conflictingFilesAction = mParams.ConflictingFilesPolicy.Resolve(requestedFilePath);
            }

            // Neither Stop nor SkipFile writes anything; the caller decides whether to go on.
            if (conflictingFilesAction == ConflictingFilesAction.Stop ||
                conflictingFilesAction == ConflictingFilesAction.SkipFile)
            {
                return conflictingFilesAction;
            }

            await CreateFileAsync(entry, requestedFilePath, conflictingFilesAction).ConfigureAwait(false);

            return conflictingFilesAction;
        }

        private string GetEntrySubPath(ZipArchiveEntry entry)
        {
            var entrySubPath = entry.FullNameAsFileSystemSubPath();
            // With ExtractToRootDirectory, "docs/sub/report.txt" becomes "report.txt". Same-named
            // files from different folders then collide and go through the conflict policy.
            if (mParams.Options == ExtractArchiveOptions.ExtractToRootDirectory)
            {
                var lastSepIdx = entrySubPath.LastIndexOf(Path.DirectorySeparatorChar);
                if (lastSepIdx > -1)
                {
                    entrySubPath = entrySubPath.Substring(lastSepIdx + 1);
                }
            }
            // The check runs after flattening, so it tests the path that is actually written.
            EnsureSubPathStaysInDirectory(entrySubPath);
            return entrySubPath;
        }

        private static void EnsureSubPathStaysInDirectory(string entrySubPath)
        {
            var segments = entrySubPath.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Both separators are split on and each segment is trimmed, so " .. " is rejected as
            // well.
            if (Path.IsPathRooted(entrySubPath) || segments.Any(s => s.Trim() == ".."))
            {
                throw new InvalidDataException("Archive entry '" + entrySubPath + "' is outside of the destination directory.");
            }
        }

        private async Task CreateFileAsync(ZipArchiveEntry entry, FilePath requestedDestFilePath, ConflictingFilesAction conflictingFilesAction)
        {
            var destFilePath = requestedDestFilePath;
            // Parent directories are created here because a file entry need not follow an entry
            // for its folder.
            mFileSystem.CreateDirectoryIfNotExists(destFilePath.DirectoryPath);
            if (conflictingFilesAction == ConflictingFilesAction.CreateNewFile)
            {
                // CreateNewFile leaves the existing file alone and writes to another free path.
                destFilePath = mFileSystem.GetNextAvailableFilePath(destFilePath);
            }

            // Only Overwrite may replace a file; for CreateNewFile the new path should not exist.
            var replaceExisting = conflictingFilesAction == ConflictingFilesAction.Overwrite;

            // The entry stream is disposed once the copy to disk finishes.
            using (var fileStream = entry.Open())
            {
                await mFileSystem.CreateFileAsync(destFilePath, fileStream, replaceExisting).ConfigureAwait(false);
            }
        }

        private bool OnFilterEntry(ZipArchiveEntry e)
        {
            return mParams.Filter.PassesFilter(e);
        }
    }
}
