/*
 * Convenience extensions over IFileContentService that fill in CancellationToken.None and open a
 * file's content as a read-only ZipArchive for the duration of a caller's callback. Every zip
 * overload opens the stream through the token-less stream extension, wraps it in a ZipArchive, and
 * runs the callback. It then disposes the archive and then the stream when the callback, or the
 * task it returns, has finished. Overloads without a continueOnCapturedContext argument pass
 * false, so continuations after the awaits need not resume on the caller's synchronization
 * context.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.IO
{
    public static class IFileContentServiceExtensions
    {
        public static Task<bool> IsContentAvailableOnDiskAsync(this IFileContentService fileContentService, FilePath filePath)
        {
            return fileContentService.IsContentAvailableOnDiskAsync(filePath, CancellationToken.None);
        }

        public static Task<Stream> OpenFileStreamForReadingAsync(this IFileContentService fileContentService, FilePath filePath)
        {
            return fileContentService.OpenFileStreamForReadingAsync(filePath, CancellationToken.None);
        }

        public static Task<TResult> OpenZipArchiveForReadingAsync<TResult>(this IFileContentService fileContentService, FilePath filePath, Func<ZipArchive, TResult> action)
        {
            return OpenZipArchiveForReadingAsync(fileContentService, filePath, false, action);
        }

        /// <summary>
        /// The callback's result is returned only after the archive and stream are disposed. It
        /// must therefore not read entries lazily, as an unenumerated query over archive.Entries
        /// would.
        /// </summary>
        public static async Task<TResult> OpenZipArchiveForReadingAsync<TResult>(this IFileContentService fileContentService, FilePath filePath, bool continueOnCapturedContext, Func<ZipArchive, TResult> action)
        {
            using (var fileStream = await fileContentService.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(continueOnCapturedContext))
            using (var archive = new ZipArchive(fileStream))
                return action(archive);
        }

        public static Task<TResult> OpenZipArchiveForReadingAsync<TResult>(this IFileContentService fileContentService, FilePath filePath, Func<ZipArchive, Task<TResult>> action)
        {
            return OpenZipArchiveForReadingAsync(fileContentService, filePath, false, action);
        }

        public static async Task<TResult> OpenZipArchiveForReadingAsync<TResult>(this IFileContentService fileContentService, FilePath filePath, bool continueOnCapturedContext, Func<ZipArchive, Task<TResult>> action)
        {
            // The callback's task is awaited inside the using blocks, so the archive stays open
            // until that task completes rather than being disposed as soon as the task is handed
            // back.
            using (var fileStream = await fileContentService.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(continueOnCapturedContext))
            using (var archive = new ZipArchive(fileStream))
                return await action(archive).ConfigureAwait(continueOnCapturedContext);
        }

        public static Task OpenZipArchiveForReadingAsync(this IFileContentService fileContentService, FilePath filePath, Func<ZipArchive, Task> asyncAction)
        {
            return OpenZipArchiveForReadingAsync(fileContentService, filePath, false, asyncAction);
        }

        public static async Task OpenZipArchiveForReadingAsync(this IFileContentService fileContentService, FilePath filePath, bool continueOnCapturedContext, Func<ZipArchive, Task> asyncAction)
        {
            using (var fileStream = await fileContentService.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(continueOnCapturedContext))
            using (var archive = new ZipArchive(fileStream))
                await asyncAction(archive).ConfigureAwait(continueOnCapturedContext);
        }

        /// <summary>
        /// The token reaches only the callback; the stream is opened through the overload that
        /// passes CancellationToken.None, and both awaits use ConfigureAwait(false).
        /// </summary>
        public static async Task<TResult> OpenZipArchiveForReadingAsync<TResult>(this IFileContentService fileContentService, FilePath filePath, CancellationToken cancellation, Func<ZipArchive, CancellationToken, Task<TResult>> action)
        {
            using (var fileStream = await fileContentService.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(false))
            using (var archive = new ZipArchive(fileStream))
                return await action(archive, cancellation).ConfigureAwait(false);
        }
    }
}
