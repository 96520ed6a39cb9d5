/*
 * Groups the asset metadata found in one file, named by ContainigFilePath.
 */
using System.Collections.Generic;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IMaxAssets
    {
        FilePath ContainigFilePath { get; }
        IEnumerable<IMaxAssetMetadata> AssetsMetadata { get; }
    }
}
