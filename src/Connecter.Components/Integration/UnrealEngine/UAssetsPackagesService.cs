/*
 * Exposes package reading as a shared MEF service. Metadata requests are forwarded to a
 * UAssetPackageMetadataReader built on the same file content service, while entry listing is done
 * here. Listing keeps the zip entries that are files and whose full name starts with "Assets", and
 * turns each one into a UAssetPackageEntry from its file name and sub-path. The stream overload
 * leaves the caller's stream open, and the file overload checks that the content is on disk before
 * opening the archive.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Components.Integration.UnrealEngine
{
    /// <summary>
    /// CreationPolicy.Shared makes the container hand out a single instance, so every importer
    /// reuses the same reader.
    /// </summary>
    [Export(typeof(IUAssetsPackagesService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class UAssetsPackagesService : IUAssetsPackagesService
    {
        private readonly IFileContentService mFileContentService;
        private readonly UAssetPackageMetadataReader mMetadataService;

        [ImportingConstructor]
        public UAssetsPackagesService(IFileContentService fileContentService)
        {
            mFileContentService = fileContentService;
            mMetadataService = new UAssetPackageMetadataReader(fileContentService);
        }

        public async Task<ReadUAssetPackageMetadataResult> ReadMetadataAsync(Stream stream, CancellationToken cancellation)
        {
            return await mMetadataService.ReadMetadataFromStreamAsync(stream, cancellation).ConfigureAwait(false);
        }

        public async Task<ReadUAssetPackageMetadataResult> ReadMetadataAsync(FilePath filePath, CancellationToken cancellation)
        {
            return await mMetadataService.ReadMetadataFromFileAsync(filePath, cancellation).ConfigureAwait(false);
        }

        public Task<ReadUAssetPackageEntriesResult> ReadEntriesAsync(Stream stream, CancellationToken cancellation)
        {
            return Task.Run(() =>
            {
                using (var zipArchive = new ZipArchive(stream, ZipArchiveMode.Read, leaveOpen: true))
                {
                    // StartsWith is a plain prefix test: "Assets/Tex/a.png" and "AssetsOld/b.png"
                    // both pass, while "Docs/c.txt" does not. IsFile drops directory entries.
                    var entries = zipArchive.Entries
                        .Where(e => e.IsFile() && e.FullName.StartsWith("Assets"))
                        .Select(e => new UAssetPackageEntry(e.Name.ToFileName(), e.FullNameAsFileSystemSubPath()))
                        .ToArray();

                    // This check runs only after the whole list is built, so cancelling can't
                    // interrupt enumeration. The Task.Run call here receives no token.
                    cancellation.ThrowIfCancellationRequested();

                    return ReadUAssetPackageEntriesResult.Successful(entries);
                }
            });
        }

        public async Task<ReadUAssetPackageEntriesResult> ReadEntriesAsync(FilePath filePath, CancellationToken cancellation)
        {
            var isContentAvailable = await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false);
            // Missing content returns the ContentNotAvailable result instead of throwing.
            if(!isContentAvailable)
                return ReadUAssetPackageEntriesResult.ContentNotAvailable;
            
            var entries = await mFileContentService.OpenZipArchiveForReadingAsync(filePath, async zipArchive =>
            {
                return zipArchive.Entries
                    .Where(e => e.IsFile() && e.FullName.StartsWith("Assets"))
                    .Select(e => new UAssetPackageEntry(e.Name.ToFileName(), e.FullNameAsFileSystemSubPath()))
                    .ToArray();
            });

            return ReadUAssetPackageEntriesResult.Successful(entries);
        }
    }
}
