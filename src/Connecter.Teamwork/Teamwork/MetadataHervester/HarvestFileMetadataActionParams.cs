using System.Collections.Concurrent;
using System.Threading;
using Connecter.Model.Items;
using sybelio.IO;

namespace Connecter.Teamwork.MetadataHervester
{
    /// <summary>
    /// One file of a harvest run, the run's shared list of results and its options.
    /// </summary>
    internal class HarvestFileMetadataActionParams
    {
        public IFileInfo FileInfo { get; private set; }
        public ConcurrentBag<AssetMetadataData> MetadataList { get; private set; }
        public bool RefreshMetadata { get; private set; }
        public bool IncludePreviews { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        public HarvestFileMetadataActionParams(
            IFileInfo fileInfo,
            ConcurrentBag<AssetMetadataData> metadataList,
            bool refreshMetadata,
            bool includePreviews,
            CancellationToken cancellation)
        {
            FileInfo = fileInfo;
            MetadataList = metadataList;
            RefreshMetadata = refreshMetadata;
            IncludePreviews = includePreviews;
            Cancellation = cancellation;
        }
    }
}
