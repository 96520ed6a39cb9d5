/*
 * Adapts an injected IFileSystem to IFileContentService by forwarding each call to it. Reads and
 * writes pass straight through, and content counts as available on disk exactly when the file
 * system does not report the file as offline.
 */
using Connecter.IO;

using sybelio.IO;

using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.IO
{
    internal class FileContentServiceImpl : IFileContentService
    {
        private readonly IFileSystem mFileSystem;

        public FileContentServiceImpl(IFileSystem fileSystem)
        {
            this.mFileSystem = fileSystem;
        }

        public bool IsContentAvailableOnDisk(FilePath filePath)
        {
            return !mFileSystem.IsFileOffline(filePath);
        }

        public Task<bool> IsContentAvailableOnDiskAsync(FilePath filePath, CancellationToken cancellation)
        {
            // Runs the offline check on a thread-pool thread, so the caller can await it instead
            // of blocking on a possibly slow query.
            return Task.Run(() => !mFileSystem.IsFileOffline(filePath));
        }

        public async Task<Stream> OpenFileStreamForReadingAsync(FilePath filePath, CancellationToken cancellation)
        {
            return await mFileSystem.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(false);
        }
        public Task WriteDataToFileAsync(FilePath filePath, byte[] data)
        {
            return mFileSystem.WriteDataToFileAsync(filePath, data);
        }
    }
}
