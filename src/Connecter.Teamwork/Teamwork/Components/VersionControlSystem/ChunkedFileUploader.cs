/*
 * Uploads the contents of a stream's buffer to a URL as a series of PUT requests, each carrying
 * one slice of the buffer and a Content-Range header. UploadAsync gets the chunk count, then
 * either awaits each chunk in turn or starts a task per chunk, with a semaphore limiting how many
 * run at once. LoopChunksAsync computes the slice offsets for both paths. All requests share one
 * cancellation token, which a parallel failure cancels so that chunks still waiting for a slot
 * stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class ChunkedFileUploader
    {
        private readonly IRequestService mRequestService;
        private readonly IWebRequestFactory mWebRequestFactory;
        /// <summary>
        /// Sized to ParallelUploadsCount, so at most that many chunk requests hold a slot at the
        /// same time.
        /// </summary>
        private readonly SemaphoreSlim mSemaphore;
        private readonly CancellationTokenSource mCancellationTokenSource;
        private readonly CancellationToken mCancellationToken;

        private readonly UploadFileInChunksParams mParams;

        private int ChunkSize => mParams.ChunkSize;
        private long TotalSize => mParams.ContentStream.Length;

        public ChunkedFileUploader(IRequestService requestService, IWebRequestFactory webRequestFactory, UploadFileInChunksParams prms)
        {
            mRequestService = requestService;
            mWebRequestFactory = webRequestFactory;
            mParams = prms;
            mSemaphore = new SemaphoreSlim(mParams.ParallelUploadsCount);
            mCancellationTokenSource = new CancellationTokenSource();
            mCancellationToken = mCancellationTokenSource.Token;
        }

        public async Task UploadAsync()
        {
            // uploading file to the server in chunks
            var chunksCount = ChunkedUploadUtils.CalculateChunksCount(TotalSize, ChunkSize);

            // A count of one or less takes the sequential path, where each chunk is awaited before
            // the next starts.
            if (mParams.ParallelUploadsCount > 1)
            {
                await UploadInParallelAsync(chunksCount).ConfigureAwait(false);
            }
            else
            {
                await UploadSequentialAsync(chunksCount).ConfigureAwait(false);
            }
        }

        private async Task UploadSequentialAsync(int chunksCount)
        {
            await LoopChunksAsync(
                chunksCount,
                UploadChunkAsync
            ).ConfigureAwait(false);
        }

        private async Task UploadInParallelAsync(int chunksCount)
        {
            var tasks = new List<Task>(mParams.ParallelUploadsCount);

            await LoopChunksAsync(
                chunksCount,
                async (startOffset, endOffset, bytesCount) =>
                {
                    // Each chunk's task is started here, without waiting for earlier ones, and
                    // then waits for a semaphore slot.
                    tasks.Add(UploadChunkWithSemaphorAsync(startOffset, endOffset, bytesCount));
                }
            ).ConfigureAwait(false);

            try
            {
                // If any chunk fails, the token is cancelled so chunks not yet sending give up,
                // and the original exception is rethrown.
                await Task.WhenAll(tasks).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // ReSharper disable once InconsistentlySynchronizedField
                mCancellationTokenSource.Cancel();
                mCancellationTokenSource.Dispose();

                throw;
            }
        }

        private async Task LoopChunksAsync(int chunksCount, Func<int, long, int, Task> processChunkAsync)
        {
            // With a length of 10, a ChunkSize of 4 and three chunks, the ranges are 0-3, 4-7 and
            // then 8-9, because the last chunk takes the 2 remaining bytes.
            var endOffset = 0;
            var startOffset = 0;
            var bytesCount = ChunkSize;

            for (var chunk = 0; chunk < chunksCount; chunk++)
            {
                if (chunk == chunksCount - 1)
                {
                    // its the last chunk so read exact number of bytes available
                    bytesCount = (int)(mParams.ContentStream.Length - endOffset);
                }

                endOffset += bytesCount;

                // A last chunk with nothing left to send is skipped.
                if (bytesCount > 0)
                {
                    // The end offset is inclusive, as a Content-Range needs.
                    await processChunkAsync(startOffset, endOffset - 1, bytesCount).ConfigureAwait(false);
                    startOffset += bytesCount;
                }
            }
        }

        private async Task UploadChunkWithSemaphorAsync(int startOffset, long endOffset, int bytesCount)
        {
            try
            {
                // The slot is released when the upload finishes or throws.
                using (await mSemaphore.AcquireSlotAsync(mCancellationToken).ConfigureAwait(false))
                {
                    await UploadChunkAsync(startOffset, endOffset, bytesCount).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // the task has been cancelled somewhere else
            }
        }

        /// <summary>
        /// The chunk stream is a view over the shared buffer at startOffset, so reading it does not
        /// touch ContentStream's own position.
        /// </summary>
        private async Task UploadChunkAsync(int startOffset, long endOffset, int bytesCount)
        {
            using (var chunkStream = new MemoryStream(
                mParams.ContentStream.GetBuffer(),
                startOffset,
                bytesCount
            ))
            {
                Func<Task> createAndSendRequest = async () =>
                {
                    // Resetting to the start of the slice means that if the request service runs
                    // this delegate more than once, each send carries the whole chunk again.
                    chunkStream.Position = 0;
                    mCancellationToken.ThrowIfCancellationRequested();
                    var request = CreateWebRequest(chunkStream);
                    request.SetContentRange(startOffset, endOffset, TotalSize);

                    await request.SendAsync().ConfigureAwait(false);
                };

                // A 308 status does not throw.
                await mRequestService.MakeRequestAsync(createAndSendRequest,
                    httpStatusCode => httpStatusCode.Is308()
                                          ? HandleErrorResult.DoNotThrow()
                                          : HandleErrorResult.Throw()
                ).ConfigureAwait(false);
            }
        }

        private IWebRequest CreateWebRequest(Stream chunkStream)
        {
            var request = mWebRequestFactory.CreatePutRequest(mParams.UploadUrl, chunkStream);

            // Query parameters are added only when some are given.
            if (mParams.AdditionalParameters != null && mParams.AdditionalParameters.Any())
            {
                request.Parameters.Add(mParams.AdditionalParameters);
            }

            request.ContentType = "application/octet-stream";

            foreach (var prm in mParams.AdditionalWebRequestHeaders)
            {
                request.Headers.Add(prm.Name, prm.Value);
            }

            return request;
        }
    }
}
