namespace Connecter
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Threading;
  using System.Threading.Tasks;

  /// <summary>
  /// Static factory so the item type is inferred from the batch delegate instead of being written
  /// out.
  /// </summary>
  public static class AsyncBatchProcessor
  {
    #region Public Methods and Operators

    /// <summary>
    ///   Create an AsyncBatchProcessor instance with the given batch size and delegate for processing batches
    /// </summary>
    /// <param name="batchSize"> The size of a batch </param>
    /// <param name="processBatchAsync"> Delegate for processing a batch </param>
    /// <param name="cancellation"> Cancellation for cancelling all operations </param>
    /// <returns> a new AsyncBatchProcessor&lt; T&gt; instance </returns>
    public static AsyncBatchProcessor<T> Create<T>(
      int batchSize, Func<IReadOnlyList<T>, Task> processBatchAsync, CancellationToken cancellation = default(CancellationToken))
    {
      // Batch size, delegate and token pass through unchecked; the default token never cancels.
      return new AsyncBatchProcessor<T>(batchSize, processBatchAsync, cancellation);
    }

    #endregion
  }
}
