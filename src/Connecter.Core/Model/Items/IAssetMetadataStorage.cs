/*
 * Stores and reads asset metadata per file path: whether any is stored, a thumbnail location, a
 * timestamp, and the metadata itself, plus a bulk read keyed by ID.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IAssetMetadataStorage
  {
    Task<bool> HasStoredMetadataAsync();

    Task<string> GetThumbnailLocationAsync( FilePath filePath );

    Task<GetMetadataTimestampResult> GetTimestampAsync( FilePath filePath );

    Task<AssetMetadataData> GetAssetMetadataAsync( FilePath filePath, CancellationToken cancellation );

    /// <summary>
    /// Bulk read from a starting ID with a result cap; when the arguments are omitted they arrive
    /// as -1 and 0.
    /// </summary>
    Task<IEnumerable<AssetMetadataData>> GetAssetMetadataAsync( long fromID = -1, int maxResultsCount = 0 );
    
    /// <summary>
    /// Takes the timestamp together with the metadata and hands back the stored AssetMetadataData.
    /// </summary>
    Task<AssetMetadataData> StoreAsync( FilePath filePath, AssetMetadataTimestamp timestamp, AssetMetadata metadata );
  }
}
