/*
 * Exposes file-content operations through MEF as one shared IFileContentService that forwards each
 * call to an inner FileContentServiceDummyImpl built in its constructor. The inner object reports
 * content as available on disk for any path. It passes reads and writes straight to the imported
 * IFileSystem.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using sybelio.IO;

namespace Connecter.IO
{
    [Export(typeof(IFileContentService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FileContentService : IFileContentService
    {
        private readonly IFileContentService mImplementation;

        [ImportingConstructor]
        public FileContentService(IFileSystem fileSystem)
        {
            // Every member below delegates to this object, so the type built here alone decides
            // how the exported service behaves.
            mImplementation = new FileContentServiceDummyImpl(fileSystem);
        }

        #region Implementation of IFileContentService

        /// <inheritdoc />
        public bool IsContentAvailableOnDisk(FilePath filePath)
        {
            return mImplementation.IsContentAvailableOnDisk(filePath);
        }

        /// <inheritdoc />
        public Task<bool> IsContentAvailableOnDiskAsync(FilePath filePath, CancellationToken cancellation)
        {
            return mImplementation.IsContentAvailableOnDiskAsync(filePath, cancellation);
        }

        /// <inheritdoc />
        public Task<Stream> OpenFileStreamForReadingAsync(FilePath filePath, CancellationToken cancellation)
        {
            return mImplementation.OpenFileStreamForReadingAsync(filePath, cancellation);
        }

        /// <inheritdoc />
        public Task WriteDataToFileAsync(FilePath filePath, byte[] data)
        {
            return mImplementation.WriteDataToFileAsync(filePath, data);
        }

        #endregion // Implementation of IFileContentService
    }

    /// <summary>
    /// Dummy implementation of <see cref="IFileContentService"/>.
    /// </summary>
    internal class FileContentServiceDummyImpl : IFileContentService
    {
        private readonly IFileSystem mFileSystem;

        public FileContentServiceDummyImpl(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        #region Implementation of IFileContentService

        /// <inheritdoc />
        public bool IsContentAvailableOnDisk(FilePath filePath)
        {
            // Returns true for any path without consulting mFileSystem, so this check never tells
            // callers whether the file exists.
            return true;
        }

        /// <inheritdoc />
        public Task<bool> IsContentAvailableOnDiskAsync(FilePath filePath, CancellationToken cancellation)
        {
            // Already completed, so the cancellation token is never observed and the answer always
            // matches the synchronous check.
            return Task.FromResult(result: true);
        }

        /// <inheritdoc />
        public async Task<Stream> OpenFileStreamForReadingAsync(FilePath filePath, CancellationToken cancellation)
        {
            // ConfigureAwait(false) lets the continuation resume on any thread instead of the
            // captured context.
            return await mFileSystem.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(false);
        }

        /// <inheritdoc />
        public Task WriteDataToFileAsync(FilePath filePath, byte[] data)
        {
            // The file system's task is returned without awaiting, so its completion and
            // exceptions reach the caller unchanged.
            return mFileSystem.WriteDataToFileAsync(filePath, data);
        }

        #endregion // Implementation of IFileContentService
    }
}
