/*
 * Holds the inputs for PckageAssetAction. These are the source folder that is zipped and then
 * deleted, the destination folder for the package, and the exported assets. The first asset names
 * the package, and all of them go into the manifest.
 */
using System.Collections.Generic;

namespace Connecter.Components.Integration.UnrealEngine
{
    using Connecter.IO;

    internal class PckageAssetActionParams
    {

        public DirectoryPath SrcDirectoryPath { get; private set; }
        public DirectoryPath DestDirectoryPath { get; private set; }
        /// <summary>
        /// Read at least twice: once for the package name and once for the manifest.
        /// </summary>
        public IEnumerable<UAssetInfo> ExportedAssets { get; private set; }

        public PckageAssetActionParams(DirectoryPath srcDirectoryPath,
            DirectoryPath destDirectoryPath,
            IEnumerable<UAssetInfo> exportedAssets)
        {

            ExportedAssets = exportedAssets;
            SrcDirectoryPath = srcDirectoryPath;
            DestDirectoryPath = destDirectoryPath;
        }

    }
}
