/*
 * Provides an asset metadata store that keeps nothing: each lookup completes at once with an empty
 * or null result, and each write is discarded. All tasks are already completed when returned, so
 * awaiting them never waits, and no state is shared between calls.
 */
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using Connecter.IO;
using Connecter.Model.Items;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Personal.Items
{
    [Export(typeof(IAssetMetadataStorage))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class AssetMetadataStorage : IAssetMetadataStorage
    {
        public Task<string> GetThumbnailLocationAsync(FilePath filePath)
        {
            // An empty string, not null, is returned as the location.
            return Task.FromResult(string.Empty);
        }

        public Task<AssetMetadataData> GetAssetMetadataAsync(FilePath filePath, CancellationToken cancellation)
        {
            return Task.FromResult((AssetMetadataData)null);
        }

        /// <summary>
        /// fromID and maxResultsCount are ignored; the sequence is empty rather than null, so
        /// callers can enumerate it directly.
        /// </summary>
        public Task<IEnumerable<AssetMetadataData>> GetAssetMetadataAsync(long fromID = -1, int maxResultsCount = 0)
        {
            return Task.FromResult(Enumerable.Empty<AssetMetadataData>());
        }

        public Task<GetMetadataTimestampResult> GetTimestampAsync(FilePath filePath)
        {
            return Task.FromResult(GetMetadataTimestampResult.Empty());
        }

        /// <summary>
        /// False matches StoreAsync and UpdateAsync keeping nothing and returning null.
        /// </summary>
        public Task<bool> HasStoredMetadataAsync()
        {
            return Task.FromResult(false);
        }

        public Task<AssetMetadataData> StoreAsync(FilePath filePath, AssetMetadataTimestamp timestamp, AssetMetadata metadata)
        {
            return Task.FromResult((AssetMetadataData)null);
        }

        public Task<AssetMetadataData> UpdateAsync(FilePath filePath, AssetMetadataTimestamp timestamp, AssetMetadata metadata)
        {
            return Task.FromResult((AssetMetadataData)null);
        }
    }
}
