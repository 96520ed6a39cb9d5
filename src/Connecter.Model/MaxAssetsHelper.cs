/*
 * Reads asset metadata from max files through an `IAssetsReader` and writes changed entries back.
 * On read, assets with an empty file name are dropped and names beginning with backslashes are
 * trimmed. Updates follow a fixed order: confirm the file exists and still matches the stored
 * `MaxFileIdentity`, run the supplied write delegate, then refresh that identity. The refreshed
 * identity is what the next update compares against. `UpdateAssets` is the standard delegate: it
 * writes dirty assets and clears their flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Connecter.IO;
using Connecter.Model.Assets;
using sybelio;
using sybelio.Diagnostics;
using Sybelio.FileFormats;
using Sybelio.FileFormats.Max;
using sybelio.IO;

namespace Connecter.Model
{
    internal class MaxAssetsHelper
    {
        /// <summary>
        /// Caps how many timestamp-only identity reads follow a write before falling back to a
        /// hash.
        /// </summary>
        private const int GetFileIdentityRetriesCount = 3;
        private readonly IFileSystem mFileSystem;
        private readonly IAssetsReader mAssetsReader;

        public MaxAssetsHelper(IFileSystem fileSystem, IAssetsReader assetsReader)
        {
            mFileSystem = fileSystem;
            mAssetsReader = assetsReader;
            // Computed once from the reader at construction and not refreshed afterwards.
            SupportedExtensions = assetsReader.SupportedExtensions.Select(e => FileExtension.Create(e)).ToArray();
        }

        public IEnumerable<FileExtension> SupportedExtensions { get; private set; }

        public bool SupporsExtension(FileExtension extension)
        {
            // Asks the reader directly instead of consulting `SupportedExtensions`.
            return mAssetsReader.SupportsExtension(extension.Value);
        }

        #region GETASSETFROMSTRAEM
        public IEnumerable<MaxAssetMetadataDetails> GetAssetsFromStream(Stream stream)
        {
            var assets = mAssetsReader.ReadAssets(stream);
            var filteredsAssets = ProcessAndFilterInvalidAssets(assets);

            return filteredsAssets.Select(a => MaxAssetMetadataFactory.CreateDetails(a)).ToArray();
        }

        public MaxAssetsCreationResult GetAssetsFromFile(FilePath filePath)
        {
            // Existence is checked again after reading because the file info can still report it
            // missing.
            if (!mFileSystem.FileExists(filePath)) throw new FileNotFoundException($"Cannot get assets for {filePath}. The file is missing");

            var loadedAssets = mAssetsReader.ReadAssets(filePath.FullPath);
            var fileInfo = mFileSystem.GetFileInfo(filePath.FullPath);

            if (!fileInfo.Exists) throw new FileNotFoundException($"Error occured while trying to get the file info for {filePath}. The file is missing");

            var filteredsAssets = ProcessAndFilterInvalidAssets(loadedAssets);

            return MaxAssets.FromFileInfo(filePath, fileInfo, filteredsAssets);
        }
        #endregion

        #region UPDATE ASSETS
        public IEnumerable<MaxAssetMetadata> UpdateAssets(MaxAssets assets)
        {
            var assetsMeta = new List<MaxAssetMetadata>();
            // The delegate returns false when nothing is dirty, so `PerformUpdate` then leaves the
            // identity untouched and an empty list is returned.
            this.PerformUpdate(assets, (IAssetsReader reader) =>
            {
                var dirtyAssets = assets.AssetsMetadata.Cast<MaxAssetMetadata>().Where(a => a.IsDirty).ToArray();

                if (!dirtyAssets.Any())
                {
                    return false;
                }

                reader.UpdateAssetsInFile(assets.ContainigFilePath.FullPath, dirtyAssets.Select(s => s.AssetMetadata));

                // Flags are cleared only after `UpdateAssetsInFile` returns; if it throws, the
                // assets stay dirty and the exception propagates.
                foreach(var a in dirtyAssets)
                { 
                    a.IsDirty = false;
                    assetsMeta.Add(a);
                }
                return true;
            });

            return assetsMeta;

        }

        public void PerformUpdate(MaxAssets assets, Func<IAssetsReader, bool> updateAction)
        {
            this.PerformUpdateValidations(assets);

            // Validation runs before the delegate, so a missing or changed file throws before
            // anything is written.
            if (!updateAction(mAssetsReader)) return;

            bool shouldUseHash = StringUtil.IsNotNullOrEmpty(assets.MaxFileIdentity.Hash);

            if (shouldUseHash)
            {
                // We reject the case there the Hash is changed but the timestamp is not changed.
                // This will happen when the `.max` file is being open by another activity (e.g. Oxygen)
                assets.MaxFileIdentity = mFileSystem.GetFileIdentity(assets.ContainigFilePath, true);
            }
            else
            {
                // For performance sake, identity is calculated only by timestamp, so in circumstances when max is writing
                // lots of files to the disk, the timestamp will not change as quickly as expected. Therefore we will try
                // to get file identity several times and if timestamp does not change, it will be calculated with hash.
                FileIdentity newIdentity = null;
                // Makes at most 3 reads with a 100 ms sleep after each unchanged one, including
                // the last, so up to about 300 ms elapses before the hash fallback.
                for (int i = 0; i < GetFileIdentityRetriesCount; i++)
                {
                    newIdentity = mFileSystem.GetFileIdentity(assets.ContainigFilePath, false); // get timestamp only

                    if (newIdentity != assets.MaxFileIdentity) break;

                    Thread.Sleep(100);
                }

                // Fetching a hash here means a stored identity with a non-empty `Hash` makes later
                // `HasFileChanged` calls compare by hash.
                if (newIdentity.LastWriteTime == assets.MaxFileIdentity.LastWriteTime)
                {
                    newIdentity = mFileSystem.GetFileIdentity(assets.ContainigFilePath, true); // retrieve hash
                }

                assets.MaxFileIdentity = newIdentity;   
            }
        }
        #endregion

        private IEnumerable<AssetMetaData> ProcessAndFilterInvalidAssets(IEnumerable<AssetMetaData> assets)
        {
            // `ToArray` forces the filter to run exactly once, because validation also mutates
            // file names.
            return assets.Where(m => ValidateAndProcessAsset(m)).ToArray();
        }

        #region ISMODIFIED
        private bool ValidateAndProcessAsset(AssetMetaData assetMetadata)
        {
            if (StringUtil.IsNullOrEmpty(assetMetadata.FileName))
            {
                return false;
            }

            this.ProcessFileName(assetMetadata);
            return true;
        }

        private void ProcessFileName(AssetMetaData assetMetadata)
        {
            try
            {
                // For example, `"\a.png"` has the directory `"\"`, which is all backslashes, so it
                // becomes `"a.png"`; `"\maps\a.png"` stays unchanged.
                if (assetMetadata.FileName.StartsWith(@"\"))
                {
                    string dir = Path.GetDirectoryName(assetMetadata.FileName);
                    if (StringUtil.IsNotNullOrEmpty(dir))
                    {
                        if (dir.All(c => c == '\\'))
                        {
                            assetMetadata.ChangeFullPath(assetMetadata.FileName.Substring(dir.Length));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the asset is still kept as valid.
                Log.Error(ex, "Error while processing AssetMetadataFilename");
            }
        }
        #endregion

        private void PerformUpdateValidations(MaxAssets assets)
        {
            // Existence is checked first so a missing file is reported as `FileNotFoundException`,
            // not as a modification.
            if (!mFileSystem.FileExists(assets.ContainigFilePath))
            {
                throw new FileNotFoundException($"Cannot update assets for max file {assets.ContainigFilePath}. The file is missing");
            }

            if (this.HasFileChanged(assets))
            {
                throw new FileModifiedException($"Cannot update assets for max file {assets.ContainigFilePath}. The file has changed");
            }
        }

        #region HASCHANGED
        private bool HasFileChanged(MaxAssets assets)
        {
            bool shouldUseHash = StringUtil.IsNotNullOrEmpty(assets.MaxFileIdentity.Hash);
            var fileIdentity = mFileSystem.GetFileIdentity(assets.ContainigFilePath, shouldUseHash);

            if (shouldUseHash)
            {
                // In hash mode only the hash matters, compared case-insensitively; timestamps are
                // ignored.
                return !string.Equals(fileIdentity.Hash, assets.MaxFileIdentity.Hash, StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                // Without a stored hash, the whole identity is compared using
                // `FileIdentity.Equals`.
                return !fileIdentity.Equals(assets.MaxFileIdentity);
            }
        }
        #endregion
        
    }
}
