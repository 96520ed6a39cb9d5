using System;
using System.Collections.Generic;
using System.Threading;

namespace Connecter
{
    public partial class BatchProcessor<T>
    {
        /// <summary>
        /// A processor whose callback takes no cancellation token and that is never cancelled.
        /// </summary>
        public BatchProcessor(int batchSize, Action<IReadOnlyList<T>> processBatch)
            : this(batchSize, (batch, cancellation) => processBatch(batch), CancellationToken.None)
        {
        }
    }
}
