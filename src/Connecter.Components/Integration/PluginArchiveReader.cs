/*
 * Reads a manifest out of a plugin or package zip archive. The file-path and byte-array entry
 * points open the data as a read-mode ZipArchive and pass it to the ZipArchive overloads. Those
 * overloads pick the first entry whose Name contains "manifest.json" and deserialize it with
 * PluginManifestSerializer. The overloads differ by result type (PluginManifest, PackageManifest
 * or a generic TManifest) and by being sync or async. Each returns null or default when no entry
 * matches.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Integration;
using sybelio.IO;

namespace Connecter.Components.Integration
{
    internal static class PluginArchiveReader
    {
        /// <summary>
        /// Only the first entry's root directory is used, so this relies on a single-root layout
        /// such as the one PluginArchiveValidator.Validate checks. First() throws
        /// InvalidOperationException on an archive with no entries.
        /// </summary>
        public static DirectoryName GetRootFolderName(ZipArchive pluginArchive)
        {
            return pluginArchive.Entries.First().GetRootDirectoryName();
        }

        public static PluginManifest GetManifestFromFile(IFileSystem fileSystem, FilePath filePath)
        {
            PluginManifest manifest = null;

            using (System.IO.FileStream fileStream = fileSystem.OpenFileStreamForReading(filePath))
            {
                // Without leaveOpen, disposing the ZipArchive also disposes the underlying stream.
                // The manifest is fully deserialized inside this block because entry streams
                // cannot be read after the archive is closed.
                using (ZipArchive zipFile = new ZipArchive(fileStream))
                {
                    manifest = GetManifestFromArchive(zipFile);
                }
            }

            return manifest;
        }

        public static PackageManifest GetPackageManifestFromFile(IFileSystem fileSystem, FilePath filePath)
        {
            return GetManifestFromFile<PackageManifest>(fileSystem, filePath);
        }

        public static TManifest GetManifestFromFile<TManifest>(IFileSystem fileSystem, FilePath filePath)
        {
            // TManifest is unconstrained here. When no manifest entry exists, a value type comes
            // back as its default rather than null.
            TManifest manifest = default(TManifest);

            using (System.IO.FileStream fileStream = fileSystem.OpenFileStreamForReading(filePath))
            {
                using (ZipArchive zipFile = new ZipArchive(fileStream))
                {
                    manifest = GetManifestFromArchive<TManifest>(zipFile);
                }
            }

            return manifest;
        }

        public static PluginManifest GetManifestFromArchive(byte[] archiveData)
        {
            PluginManifest manifest = null;

            using (MemoryStream memoryStream = new MemoryStream(archiveData))
            {
                using (ZipArchive zipFile = new ZipArchive(memoryStream))
                {
                    manifest = GetManifestFromArchive(zipFile);
                }
            }

            return manifest;
        }

        public static PackageManifest GetPackageManifestFromArchive(byte[] archiveData)
        {
            return GetManifestFromArchive<PackageManifest>(archiveData);
        }

        public static Task<PluginManifest> GetManifestFromArchiveAsync(byte[] archiveData)
        {
            return GetManifestFromArchiveAsync<PluginManifest>(archiveData);
        }

        public static async Task<TManifest> GetManifestFromArchiveAsync<TManifest>(byte[] archiveData) where TManifest : class
        {
            TManifest manifest = default(TManifest);

            using (MemoryStream memoryStream = new MemoryStream(archiveData))
            {
                using (ZipArchive zipFile = new ZipArchive(memoryStream))
                {
                    // ConfigureAwait(false) lets the rest of the method, including disposal of the
                    // archive and memory stream, run off the caller's synchronization context.
                    manifest = await GetManifestFromArchiveAsync<TManifest>(zipFile).ConfigureAwait(false);
                }
            }

            return manifest;
        }

        /// <summary>
        /// Same open-wrap-delegate pattern as the other byte-array overloads, but synchronous and
        /// without the class constraint.
        /// </summary>
        public static TManifest GetManifestFromArchive<TManifest>(byte[] archiveData)
        {
            TManifest manifest = default(TManifest);

            using (MemoryStream memoryStream = new MemoryStream(archiveData))
            {
                using (ZipArchive zipFile = new ZipArchive(memoryStream))
                {
                    manifest = GetManifestFromArchive<TManifest>(zipFile);
                }
            }

            return manifest;
        }

        public static PluginManifest GetManifestFromArchive(ZipArchive zipArchive)
        {
            PluginManifest manifest = null;

            // ZipArchiveEntry.Name is the file-name part without folders, so a matching entry at
            // any depth is accepted. When several match, the one listed first in the archive wins.
            // For example, with Plugin/manifest.json listed before Plugin/sub/manifest.json, the
            // first is read.
            ZipArchiveEntry manifestEntry = zipArchive.Entries.FirstOrDefault(e => e.Name.Contains("manifest.json", true));

            if (manifestEntry != null)
            {
                // The entry stream is opened and disposed around the single deserialize call, so
                // the returned manifest does not depend on the archive staying open.
                using (System.IO.Stream manifestStream = manifestEntry.Open())
                {
                    manifest = PluginManifestSerializer.DeserializeFromStream(manifestStream);
                }
            }

            return manifest;
        }

        public static TManifest GetManifestFromArchive<TManifest>(ZipArchive zipArchive)
        {
            TManifest manifest = default(TManifest);

            // Keep this match rule identical to the other three ZipArchive overloads so that sync,
            // async and typed callers find the same entry.
            ZipArchiveEntry manifestEntry = zipArchive.Entries.FirstOrDefault(e => e.Name.Contains("manifest.json", true));

            if (manifestEntry != null)
            {
                using (System.IO.Stream manifestStream = manifestEntry.Open())
                {
                    manifest = PluginManifestSerializer.DeserializeFromStream<TManifest>(manifestStream);
                }
            }

            return manifest;
        }

        public static async Task<PluginManifest> GetManifestFromArchiveAsync(ZipArchive zipArchive)
        {
            PluginManifest manifest = null;

            ZipArchiveEntry manifestEntry = zipArchive.Entries.FirstOrDefault(e => e.Name.Contains("manifest.json", true));

            if (manifestEntry != null)
            {
                using (System.IO.Stream manifestStream = manifestEntry.Open())
                {
                    manifest = await PluginManifestSerializer.DeserializeFromStreamAsync(manifestStream).ConfigureAwait(false);
                }
            }

            return manifest;
        }

        public static async Task<TManifest> GetManifestFromArchiveAsync<TManifest>(ZipArchive zipArchive) where TManifest : class
        {
            TManifest manifest = default(TManifest);

            ZipArchiveEntry manifestEntry = zipArchive.Entries.FirstOrDefault(e => e.Name.Contains("manifest.json", true));

            if (manifestEntry != null)
            {
                using (System.IO.Stream manifestStream = manifestEntry.Open())
                {
                    // The async overloads await deserialization inside the using blocks so the
                    // entry stream stays open until reading completes.
                    manifest = await PluginManifestSerializer.DeserializeFromStreamAsync<TManifest>(manifestStream).ConfigureAwait(false);
                }
            }

            return manifest;
        }
    }
}
