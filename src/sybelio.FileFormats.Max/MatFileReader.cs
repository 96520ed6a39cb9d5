/*
 * Reads and edits the asset metadata table inside .mat compound files, leaving stream lookup,
 * parsing and rewriting to AssetMetaDataUtil. The path-based methods check the extension first and
 * throw ArgumentException for anything else. The stream overload skips that check and opens the
 * file through CompoundFileReader. Updates and deletes commit only when at least one given GUID
 * matches an entry.
 */
using OpenMcdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sybelio.FileFormats.Max
{
    public class MatFileReader : IMatFileReader, IAssetsReader
    {
        public IEnumerable<string> SupportedExtensions { get; private set; }

        public MatFileReader()
        {
            // Keep this list in step with the literal compared in SupportsExtension and
            // IsMatFfile.
            this.SupportedExtensions = new string[] { ".mat" };
        }

        #region IFileExtensionManager Implementation

        public bool SupportsExtension(string extension)
        {
            // The leading dot is required, so "mat" returns false while ".MAT" returns true.
            return string.Equals(extension, ".mat", StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region IAssetsReader Implementation

        /// <summary>
        /// The compound file is disposed on return, so the entries are read into a list before
        /// leaving the using block. A file with no asset stream yields an empty sequence.
        /// </summary>
        public IEnumerable<AssetMetaData> ReadAssets(string fileFullPath)
        {
            ValidateFileExtension(fileFullPath);

            using (var cf = RootStorage.OpenRead(fileFullPath))
            {
                var assetsStream = AssetMetaDataUtil.FindFileAssetMetadataStream(cf);
                if (assetsStream == null)
                    return Enumerable.Empty<AssetMetaData>();

                return AssetMetaDataUtil.ReadAssetsFromCFStream(assetsStream);
            }
        }

        /// <summary>
        /// Same as the path overload, but accepts any stream without checking the extension.
        /// </summary>
        public IEnumerable<AssetMetaData> ReadAssets(Stream stream)
        {
            return CompoundFileReader.OpenCompoundFileForReading(stream, cf =>
            {
                var assetsStream = AssetMetaDataUtil.FindFileAssetMetadataStream(cf);
                if (assetsStream == null)
                    return Enumerable.Empty<AssetMetaData>();

                return AssetMetaDataUtil.ReadAssetsFromCFStream(assetsStream);
            });
        }

        public void UpdateAssetsInFile(string fileFullPath, IEnumerable<AssetMetaData> assets)
        {
            ValidateFileExtension(fileFullPath);
            // A file without an asset stream throws here, whereas ReadAssets returns an empty
            // sequence for it.
            AssetMetaDataUtil.UpdateAssetsInFile(fileFullPath, assets);
        }

        public void DeleteAssetsFromFile(string fileFullPath, IEnumerable<AssetMetaData> assetsToDelete)
        {
            ValidateFileExtension(fileFullPath);
            // Matched entries are blanked, not removed, so a later ReadAssets still returns them
            // with an empty GUID and empty strings.
            AssetMetaDataUtil.DeleteAssetsFromFile(fileFullPath, assetsToDelete);
        }

        #endregion

        #region Utility Methods

        private void ValidateFileExtension(string fileFullPath)
        {
            if (!IsMatFfile(fileFullPath))
                throw new ArgumentException("only mat files are supported");
        }

        private bool IsMatFfile(string fileFullPath)
        {
            // Path.GetExtension keeps the dot and takes only the last suffix, so "a.MAT" passes
            // and "a.mat.bak" fails.
            return string.Equals(Path.GetExtension(fileFullPath), ".mat", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
