/*
 * Reads the package_metadata.json entry from a zip package, either from a caller-supplied stream
 * or from a file reached through the file content service, and wraps the deserialized
 * UAssetsPackageMetadata in a result. Both paths report PackageIsCorrupted when no such entry
 * exists. The file path first asks the service whether the content is on disk. Work runs through
 * Task.Run, and zip or JSON errors are not caught here, so they fault the returned task.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Components.Integration.UnrealEngine
{
    internal class UAssetPackageMetadataReader
    {
        private readonly IFileContentService mFileContentService;

        /// <summary>
        /// The stream path never touches the service; only the file overloads use it.
        /// </summary>
        public UAssetPackageMetadataReader(IFileContentService fileContentService)
        {
            mFileContentService = fileContentService;
        }

        public Task<ReadUAssetPackageMetadataResult> ReadMetadataFromFileAsync(FilePath filePath)
        {
            // Passes CancellationToken.None, so a read started through this overload can't be
            // cancelled.
            return ReadMetadataFromFileAsync(filePath, CancellationToken.None);
        }

        public Task<ReadUAssetPackageMetadataResult> ReadMetadataFromStreamAsync(Stream stream, CancellationToken cancellation)
        {
            return Task.Run(() =>
            {
                ReadUAssetPackageMetadataResult result = null;

                // leaveOpen keeps the caller's stream usable after the archive is disposed, so the
                // caller still owns the stream and must dispose it.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true))
                {
                    // Matches on Name, the last path segment, so both "package_metadata.json" and
                    // "Docs/package_metadata.json" qualify, and the first one in entry order is
                    // used.
                    var metadataEntry = archive.Entries.FirstOrDefault(e => e.Name == "package_metadata.json");
                    if (metadataEntry != null)
                    {
                        // Cancellation is checked only here, just before the entry is
                        // decompressed. The token given to Task.Run stops the work only if it has
                        // not started yet.
                        cancellation.ThrowIfCancellationRequested();

                        using (var metadataStream = metadataEntry.Open())
                        {
                            var data = metadataStream.GetData();
                            var metadata = JSONSerializer.Instance.DeserializeFromBytes<UAssetsPackageMetadata>(data);
                            result = ReadUAssetPackageMetadataResult.Successful(metadata);
                        }
                    }
                    else
                    {
                        result = ReadUAssetPackageMetadataResult.Failed(ReadUAssetPackageMetadataStatus.PackageIsCorrupted);
                    }
                }

                return result;
            }, cancellation);
        }
        
        public Task<ReadUAssetPackageMetadataResult> ReadMetadataFromFileAsync(FilePath filePath, CancellationToken cancellation)
        {
            return Task.Run(async () =>
            {
                ReadUAssetPackageMetadataResult result = null;

                // When the content is not on disk, the method returns ContentNotAvailableOnDisk
                // without trying to open the archive.
                var isContentAvailable = await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false);
                
                if (isContentAvailable)
                {
                    // The callback sets result through the closure, and the value returned below
                    // is whatever the callback assigned.
                    await mFileContentService.OpenZipArchiveForReadingAsync(filePath, async zipArchive =>
                    {
                        var metadataEntry = zipArchive.Entries.FirstOrDefault(e => e.Name == "package_metadata.json");
                        if (metadataEntry != null)
                        {
                            cancellation.ThrowIfCancellationRequested();

                            using (var metadataStream = metadataEntry.Open())
                            {
                                var data = metadataStream.GetData();
                                var metadata = JSONSerializer.Instance.DeserializeFromBytes<UAssetsPackageMetadata>(data);
                                result = ReadUAssetPackageMetadataResult.Successful(metadata);
                            }
                        }
                        else
                        {
                            result = ReadUAssetPackageMetadataResult.Failed(ReadUAssetPackageMetadataStatus.PackageIsCorrupted);
                        }
                    });
                }
                else
                {
                    result = ReadUAssetPackageMetadataResult.Failed(ReadUAssetPackageMetadataStatus.ContentNotAvailableOnDisk);
                }

                return result;
            }, cancellation);
        }
    }
}
