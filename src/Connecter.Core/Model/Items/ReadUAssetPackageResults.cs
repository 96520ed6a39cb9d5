using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Outcome of reading the metadata of an Unreal Engine assets package.
    /// </summary>
    public sealed class ReadUAssetPackageMetadataResult
    {
        public ReadUAssetPackageMetadataStatus Status { get; private set; }

        public IUAssetsPackageMetadata Metadata { get; private set; }

        public bool IsSuccessful => Status == ReadUAssetPackageMetadataStatus.Successful;

        private ReadUAssetPackageMetadataResult(ReadUAssetPackageMetadataStatus status, IUAssetsPackageMetadata metadata)
        {
            Status = status;
            Metadata = metadata;
        }

        public static ReadUAssetPackageMetadataResult Successful(IUAssetsPackageMetadata metadata) => new ReadUAssetPackageMetadataResult(ReadUAssetPackageMetadataStatus.Successful, metadata);

        public static ReadUAssetPackageMetadataResult Failed(ReadUAssetPackageMetadataStatus status) => new ReadUAssetPackageMetadataResult(status, null);
    }

    /// <summary>
    /// Outcome of listing the entries of an Unreal Engine assets package.
    /// </summary>
    public sealed class ReadUAssetPackageEntriesResult
    {
        public static readonly ReadUAssetPackageEntriesResult ContentNotAvailable = new ReadUAssetPackageEntriesResult(ReadUAssetPackageMetadataStatus.ContentNotAvailableOnDisk, Enumerable.Empty<IUAssetsPackageEntry>());

        public ReadUAssetPackageMetadataStatus Status { get; private set; }

        public IEnumerable<IUAssetsPackageEntry> Entries { get; private set; }

        public bool IsSuccessful => Status == ReadUAssetPackageMetadataStatus.Successful;

        private ReadUAssetPackageEntriesResult(ReadUAssetPackageMetadataStatus status, IEnumerable<IUAssetsPackageEntry> entries)
        {
            Status = status;
            Entries = entries;
        }

        public static ReadUAssetPackageEntriesResult Successful(IEnumerable<IUAssetsPackageEntry> entries) => new ReadUAssetPackageEntriesResult(ReadUAssetPackageMetadataStatus.Successful, entries);
    }
}
