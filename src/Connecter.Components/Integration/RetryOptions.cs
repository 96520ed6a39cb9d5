/*
 * Immutable retry settings pairing a retry count with the wait between attempts; values are stored
 * without validation, so zero or negative counts pass through.
 */
using System;

namespace Connecter.Components.Integration
{
    public class RetryOptions
    {
        public const int DefaultRetriesCount = 1;
        public const int DefaultIntervalInSeconds = 1;

        public static readonly RetryOptions Default = new RetryOptions(1, TimeSpan.FromSeconds(1));

        public int RetriesCount { get; private set; }
        public TimeSpan RetryInterval { get; private set; }

        /// <summary>
        /// Any part not given falls back to its default: RetryOptions(3) gives 3 retries at 1
        /// second, and RetryOptions with a 5-second interval gives 1 retry at 5 seconds.
        /// </summary>
        public RetryOptions(int retriesCount)
            : this(retriesCount, TimeSpan.FromSeconds(DefaultIntervalInSeconds))
        {}

        public RetryOptions(TimeSpan retryInterval)
            : this(DefaultRetriesCount, retryInterval)
        {}

        public RetryOptions(int retriesCount, TimeSpan retryInterval)
        {
            RetriesCount = retriesCount;
            RetryInterval = retryInterval;
        }
    }
}
