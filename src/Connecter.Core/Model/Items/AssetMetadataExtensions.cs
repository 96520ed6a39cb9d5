/*
 * Keeps only the metadata records whose Metadata is a MaxAssetMetadata, subclasses included.
 */
namespace Connecter.Model.Items
{
    using Connecter.Cryptography;

    using System.Collections.Generic;
    using System.Linq;

    public static class AssetMetadataExtensions
    {
        #region Public Methods

        public static IEnumerable<AssetMetadataData> EnumerateMaxAssetMetadata(this IEnumerable<AssetMetadataData> metadataList)
        {
            // The filter is lazy and runs again each time the result is enumerated.
            return metadataList.Where(m => m.Metadata is MaxAssetMetadata);
        }
        #endregion
    }
}
