/*
 * Uploads the content stream to Azure Blob Storage as separate blocks and then commits the block
 * list so the blob is formed from them. ExecuteAsync picks a block size, gets one ID per chunk,
 * uploads each block either in parallel or one by one, and commits only after every upload has
 * finished. The parallel path shares a semaphore and a cancellation token across its upload tasks.
 * Each block is sent as a MemoryStream view over the content stream's buffer at that block's
 * offset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter;
using sybelio.api.Rest.Utility;
using sybelio.api.Rest.Web;

namespace Connecter.Teamwork.Components.VersionControlSystem.Azure
{
  internal class UploadBlobInBlocksAction
  {
    /// <summary>
    /// The minimum and maximum bound the block size only on the parallel path. The sequential path
    /// always uses SequentialUploadBlockSize.
    /// </summary>
    private static readonly int MinBlockSize = 4.ToMegabytes();
    private static readonly int MaxBlockSize = 1.ToGigabytes();
    private static readonly int SequentialUploadBlockSize = 4.ToMegabytes();
    private static readonly int ParallelUploadsCount = 4;

    private readonly AzureBlobStoreUrlProvider mUrlProvider;
    private readonly AzureBlobStoreRequestService mRequestService;
    private readonly IWebRequestFactory mWebRequestFactory;
    private readonly UploadBlobActionParams mParams;

    private readonly SemaphoreSlim mSemaphore;
    private readonly CancellationTokenSource mCancellationTokenSource;
    private readonly CancellationToken mCancellationToken;
    private long TotalSize => mParams.ContentStream.Length;

    public UploadBlobInBlocksAction(
      IWebRequestFactory webRequestFactory,
      AzureBlobStoreUrlProvider urlProvider,
      AzureBlobStoreRequestService requestService,
      UploadBlobActionParams prms)
    {
      mWebRequestFactory = webRequestFactory;
      mUrlProvider = urlProvider;
      mRequestService = requestService;
      mParams = prms;
      // Caps the number of block uploads running at once at ParallelUploadsCount.
      mSemaphore = new SemaphoreSlim(ParallelUploadsCount);
      mCancellationTokenSource = new CancellationTokenSource();
      mCancellationToken = mCancellationTokenSource.Token;
    }

    public async Task ExecuteAsync()
    {
      var blockSize = CalculateBlockSize();
      var chunksCount = ChunkedUploadUtils.CalculateChunksCount(TotalSize, blockSize);
      var blockIDs = BlobBlockID.GenerateIDsForBlocksCount(chunksCount);

      if (ParallelUploadsCount > 1)
        await UploadBlocksInParallelAsync(blockIDs, blockSize).ConfigureAwait(false);
      else
        await UploadBlocksSequentiallyAsync(blockIDs, blockSize).ConfigureAwait(false);

      // The commit runs only after all block uploads have completed, because blocks that are not
      // in a committed list do not become part of the blob.
      await CommitBlocksAsync(blockIDs).ConfigureAwait(false);
    }

    private int CalculateBlockSize()
    {
      if (ParallelUploadsCount > 1)
      {
        // Ceiling makes ParallelUploadsCount blocks cover every byte. A 100 MB stream gives 25 MB
        // blocks. A 10 MB stream gives 2.5 MB, which is raised to the 4 MB minimum.
        var aveBlockSize = (int) Math.Ceiling((double) TotalSize/ParallelUploadsCount);
        return Math.Max(MinBlockSize, Math.Min(MaxBlockSize, aveBlockSize));
      }
      return SequentialUploadBlockSize;
    }

    private async Task UploadBlocksSequentiallyAsync(IReadOnlyList<BlobBlockID> blockIDs, int blockSize)
    {
      await LoopBlocksAsync(blockIDs, blockSize, UploadBlockAsync)
        .ConfigureAwait(false);
    }

    private async Task UploadBlocksInParallelAsync(IReadOnlyList<BlobBlockID> blockIDs, int blockSize)
    {
      var tasks = new List<Task>(ParallelUploadsCount);

      // The callback only starts an upload task and records it, so the loop does not wait for the
      // uploads. The semaphore does the throttling.
      await LoopBlocksAsync(blockIDs, blockSize,
        async (blockID, currentBlockOffset, currentBlockSize) => 
          tasks.Add(UploadBlockWithSemaphorAsync(blockID, currentBlockOffset, currentBlockSize)))
        .ConfigureAwait(false);

      try
      {
        await Task.WhenAll(tasks).ConfigureAwait(false);
      }
      catch (Exception)
      {
        // Cancels and disposes the shared token source before the first failure is rethrown to the
        // caller.
        mCancellationTokenSource.Cancel();
        mCancellationTokenSource.Dispose();
        throw;
      }
    }

    private async Task LoopBlocksAsync(
      IReadOnlyList<BlobBlockID> blockIDs,
      int blockSize,
      Func<BlobBlockID, int, int, Task> processBlockAsync
      )
    {
      // currentBlockStartOffset counts the bytes assigned so far and gives the size of the last
      // block. currentBlockOffset advances only for blocks that are actually processed.
      var currentBlockOffset = 0;
      var currentBlockSize = blockSize;
      var currentBlockStartOffset = 0;
      for (var currentBlockIndex = 0;
           currentBlockIndex < blockIDs.Count;
           ++currentBlockIndex)
      {
        var blockID = blockIDs[currentBlockIndex];

        // The last block takes whatever is left. For example, a 10 MB stream with 4 MB blocks and
        // three IDs gives blocks at 0 and 4 MB, and a last block of 10 − 8 = 2 MB.
        if (currentBlockIndex == blockIDs.Count - 1)
          currentBlockSize = (int) (mParams.ContentStream.Length - currentBlockStartOffset);

        currentBlockStartOffset += currentBlockSize;
        // A block of zero bytes, such as one from an empty stream, is not uploaded, and the offset
        // does not move.
        if (currentBlockSize > 0)
        {
          await processBlockAsync(blockID, currentBlockOffset, currentBlockSize).ConfigureAwait(false);
          currentBlockOffset += currentBlockSize;
        }
      }
    }

    private async Task UploadBlockWithSemaphorAsync(
      BlobBlockID blockID,
      int startOffset,
      int bytesCount)
    {
      // A cancellation while waiting for a slot or while uploading ends this task without an
      // error, so only real failures reach Task.WhenAll.
      try
      {
        // Disposing the slot releases it, even when the upload throws.
        using (await mSemaphore.AcquireSlotAsync(mCancellationToken).ConfigureAwait(false))
        {
          await UploadBlockAsync(blockID, startOffset, bytesCount).ConfigureAwait(false);
        }
      }
      catch (OperationCanceledException)
      {
      }
    }

    private async Task UploadBlockAsync(
      BlobBlockID blockID,
      int startOffset,
      int bytesCount)
    {
      // Can't create all memory as MemoryStreams in-advance hence otherwise
      // you get an OutOfMemory on 32bit platforms with large sizsed - hence
      // why we recreate at it's just a references anyway and we have to close
      // after use.
      using (var memoryStream = new MemoryStream(mParams.ContentStream.GetBuffer(), startOffset, bytesCount))
      {
        await mRequestService.MakeRequestAsync(async () =>
        {
          // Rewinds the stream so the request always sends the whole block from its start, even if
          // this delegate runs more than once.
          memoryStream.Position = 0;

          var uri = mUrlProvider.GetBlobUrl(mParams.BlobName);
          var requestUri = mWebRequestFactory.CreatePutRequestWithAuthorization(
            uri, 
            mRequestService.GetBearerTokenAuthHeaderValue(),
            memoryStream, 
            Parameter.Create("comp", "block"), //Block
            Parameter.CreateAndEncodeValue("blockid", blockID.ToString()));

          requestUri.ContentType = "application/octet-stream";
          mRequestService.InitializeRequestHeaders(requestUri);
          await requestUri.SendAsync().ConfigureAwait(false);
        }).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// The order of the IDs in the list sets the order in which the blocks appear in the final
    /// blob.
    /// </summary>
    private async Task CommitBlocksAsync(IEnumerable<BlobBlockID> blockIDs)
    {
      await mRequestService.MakeRequestAsync(async () =>
      {
        var uri = mUrlProvider.GetBlobUrl(mParams.BlobName);
        var blockList = BlockList.Latest(blockIDs);

        IWebRequest request = mWebRequestFactory.CreatePutRequestWithAuthorization(
          uri, 
          mRequestService.GetBearerTokenAuthHeaderValue(),
          blockList,
          Parameter.Create("comp", "blocklist")); //BlockList

        request.ContentType = "application/octet-stream";
        mRequestService.InitializeRequestHeaders(request);

        await request.GetResponseObjectAsync().ConfigureAwait(false);
      }).ConfigureAwait(false);
    }
  }
}
