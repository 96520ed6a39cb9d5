/*
 * Reports the outcome of reading asset metadata from a stream, as either a success carrying the
 * metadata or an unexpected failure carrying the exception. The private constructor limits
 * creation to the two factories, and both of them set AssetsMetadata to a non-null sequence.
 */
using Connecter.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    public class GetMaxAssetsFromStreamResult
    {
        public static GetMaxAssetsFromStreamResult Successful(IEnumerable<MaxAssetMetadataDetails> assets)
        {
            return new GetMaxAssetsFromStreamResult()
            {
                AssetsMetadata = assets,
                Status = GetMaxAssetsFromStreamStatus.Successful
            };
        }

        public static GetMaxAssetsFromStreamResult Failed(Exception exception)
        {
            // Metadata is set to an empty sequence rather than null, so callers can enumerate it
            // without checking the status first.
            return new GetMaxAssetsFromStreamResult()
            {
                Exception = exception,
                AssetsMetadata = Enumerable.Empty<MaxAssetMetadataDetails>(),
                Status = GetMaxAssetsFromStreamStatus.FailedWithUnexpectedError
            };
        }

        public bool IsSuccessful => Status == GetMaxAssetsFromStreamStatus.Successful;
        /// <summary>
        /// Any status other than Successful counts as failed; on success, Exception stays null.
        /// </summary>
        public bool HasFailed => !IsSuccessful;

        public Exception Exception { get; private set; }
        public GetMaxAssetsFromStreamStatus Status { get; private set; }
        public IEnumerable<MaxAssetMetadataDetails> AssetsMetadata { get; private set; }

        private GetMaxAssetsFromStreamResult() { }
    }
}
