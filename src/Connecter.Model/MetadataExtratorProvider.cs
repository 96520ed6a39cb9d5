/*
 * Reads metadata with the MetadataExtractor library and flattens it into FileMetadata entries.
 * Each library directory becomes one entry named after that directory, with one name/description
 * attribute per tag. For example, a file with two directories of 3 and 5 tags yields two entries
 * with 3 and 5 attributes. The two overloads run the same conversion: one reads a stream the
 * caller supplies, and the other reads a path opened through the content service.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using MetadataExtractor;

using Connecter.IO;

using sybelio.IO;

namespace Connecter.Model
{
    class MetadataExtratorProvider : IFileMetadataReader
    {
        readonly IFileContentService mFileContentService;

        /// <summary>
        /// Entries include the leading dot and are matched ignoring case, so ".JPG" and ".jpg" both
        /// match, and the repeated ".wav" is stored once by the set.
        /// </summary>
        readonly HashSet<string> mSupportedMetadataFormats = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ".jpg", ".jpeg", ".tiff", ".tif", ".webp", ".wav", ".avi", ".psd", ".png", ".bmp", ".gif", ".ico", ".pcx", ".mov", ".qt", ".mp4", ".nef", ".cr2", ".orf", ".arw", ".rw2", ".rwl", ".srw", ".xmp", ".aac", ".alac", ".flac", ".m4a", ".mp3", ".wav", ".wma"};

        public MetadataExtratorProvider(IFileContentService fileContentService)
        {
            mFileContentService = fileContentService;
        }

        public bool CanGetMetadata(FileExtension extension)
        {
            return mSupportedMetadataFormats.Contains(extension.Value);
        }

        public Task<IEnumerable<FileMetadata>> GetMetadataAsync(Stream stream, CancellationToken cancellation)
        {
            // Runs the blocking parse on the thread pool. The token only keeps the task from
            // starting, and the caller keeps ownership of the stream and disposes it.
            return Task.Run(() =>
            {
                var metadata = new List<FileMetadata>();

                var directoryList = ImageMetadataReader.ReadMetadata(stream);
                foreach (var directory in directoryList)
                {
                    // Cancellation is checked only between directories and tags, so ReadMetadata
                    // itself runs to completion once it starts.
                    cancellation.ThrowIfCancellationRequested();

                    var metadataAttributes = new List<MetadataAttribute>();
                    foreach (var tag in directory.Tags)
                    {
                        cancellation.ThrowIfCancellationRequested();

                        var md = new MetadataAttribute(tag.Name, tag.Description);
                        metadataAttributes.Add(md);
                    }

                    var fileMetadataType = new FileMetadataType(directory.Name);
                    var fileMetadata = new FileMetadata(fileMetadataType, metadataAttributes);

                    metadata.Add(fileMetadata);
                }

                return metadata.AsEnumerable();
            }, cancellation);
        }

        public async Task<IEnumerable<FileMetadata>> GetMetadataAsync(FilePath filePath, CancellationToken cancellation)
        {
            var metadata = new List<FileMetadata>();

            IReadOnlyList<MetadataExtractor.Directory> directoryList;
            // The whole parse runs synchronously while the stream is open, and the stream is
            // disposed before the conversion below begins.
            using (var stream = await mFileContentService.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(false))
            {
                directoryList = ImageMetadataReader.ReadMetadata(stream);
            }

            foreach (var directory in directoryList)
            {
                cancellation.ThrowIfCancellationRequested();

                var metadataAttributes = new List<MetadataAttribute>();
                foreach (var tag in directory.Tags)
                {
                    cancellation.ThrowIfCancellationRequested();

                    var md = new MetadataAttribute(tag.Name, tag.Description);
                    metadataAttributes.Add(md);
                }

                var fileMetadataType = new FileMetadataType(directory.Name);
                var fileMetadata = new FileMetadata(fileMetadataType, metadataAttributes);

                metadata.Add(fileMetadata);
            }

            return metadata;
        }
    }
}
