/*
 * Serves file metadata as one shared MEF export by delegating to a list of readers. The built-in
 * MetadataExtractor-based reader sits ahead of every imported reader, so it wins for any extension
 * both can handle. Reading starts only after the content service confirms the content is on disk;
 * otherwise ContentNotAvailable is returned without calling any reader.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

using Connecter.IO;

using sybelio.IO;
using sybelio.Diagnostics;

using MetadataExtractor;

namespace Connecter.Model
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IFileMetadataProvider))]
    class FileMetadataProvider : IFileMetadataProvider
    {
        readonly IFileContentService mFileContentService;
        readonly IEnumerable<IFileMetadataReader> mMetadataReaders;

        [ImportingConstructor]
        public FileMetadataProvider(sybelio.IO.IFileSystem fileSystem, IFileContentService fileContentService, [ImportMany] IEnumerable<IFileMetadataReader> fileMetadataReaders)
        {            
            mFileContentService = fileContentService;
            // Materialized to an array so each lookup below does not re-enumerate the imported
            // sequence.
            mMetadataReaders = Enumerable.Concat(new MetadataExtratorProvider[] { new MetadataExtratorProvider(fileContentService) }, fileMetadataReaders).ToArray();           
        }        

        public bool CanGetMetadata(FileExtension extension)
        {
            return mMetadataReaders.Any(r => r.CanGetMetadata(extension));
        }

        public async Task<GetFileMetadataResult> GetMetadataAsync(FilePath filePath, CancellationToken cancellation)
        {
            //quick failure if content not available
            if(!await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false)) return GetFileMetadataResult.ContentNotAvailable;
            
            // Callers should check CanGetMetadata first, because First throws
            // InvalidOperationException when no reader claims the extension.
            var metadata = await mMetadataReaders.First(r => r.CanGetMetadata(filePath.FileExtension)).GetMetadataAsync(filePath, cancellation).ConfigureAwait(false);
            return GetFileMetadataResult.Successful(metadata);
        }
    }
}
