// Written for the build: the check of which referenced files of a Max file exist on disk, called by
// MaxAssetsManager and 020's external-files view model (no part holds it).
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Model
{
    public class AnalyzeMaxAssetsActionParams
    {
        public AnalyzeMaxAssetsActionParams(IEnumerable<IMaxAssetMetadata> assetsMetadata, CancellationToken cancellation)
        {
            AssetsMetadata = assetsMetadata;
            Cancellation = cancellation;
        }

        public IEnumerable<IMaxAssetMetadata> AssetsMetadata { get; private set; }

        public CancellationToken Cancellation { get; private set; }
    }

    /// <summary>
    /// Each reference is looked for where the search rules put it (its own folder, or the Max
    /// file's folder for a reference stripped to its name) and counts as found when that file
    /// exists.
    /// </summary>
    public class AnalyzeMaxAssetsAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly AnalyzeMaxAssetsActionParams mParams;

        public AnalyzeMaxAssetsAction(IFileSystem fileSystem, AnalyzeMaxAssetsActionParams prms)
        {
            mFileSystem = fileSystem;
            mParams = prms;
        }

        public Task<AnalyzeMaxAssetsResult> ExecuteAsync()
        {
            return Task.Run(() =>
            {
                var infos = new List<MaxAssetMetadataInfo>();
                foreach (var assetMetadata in mParams.AssetsMetadata)
                {
                    mParams.Cancellation.ThrowIfCancellationRequested();

                    FilePath candidate = new MaxAssetMetadataInfo(assetMetadata, null).GetFilePathBasedOnSearchRules();
                    FilePath found = candidate != null && mFileSystem.FileExists(candidate.FullPath) ? candidate : null;
                    infos.Add(new MaxAssetMetadataInfo(assetMetadata, found));
                }

                return new AnalyzeMaxAssetsResult(infos);
            }, mParams.Cancellation);
        }
    }
}
