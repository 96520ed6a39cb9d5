/*
 * Every read goes through a compound file. The path overloads open one themselves, and the stream
 * overloads pass a callback to CompoundFileReader.OpenCompoundFileForReading. Version and file
 * info come from the first docparts of the summary properties; thumbnails and renderer come from
 * helpers in CompoundFileReader. Assets are read from the metadata stream found by
 * AssetMetaDataUtil, and the render output entry is marked by matching its name against the
 * document summary text. SetReferencedMapPaths loads the scene into memory, rewrites the asset
 * metadata and saves the result to a separate destination.
 */
namespace Sybelio.FileFormats.Max
{
    using OpenMcdf;
    using Sybelio.FileFormats.Core;
    using Sybelio.FileFormats.Core.Utils;
    using Sybelio.FileFormats.Thumbnails;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Reads a compound-storage scene file either from a path or from a stream. Each path overload
    /// opens and disposes its own CompoundFile, while the stream overloads hand the work to
    /// CompoundFileReader.OpenCompoundFileForReading. Exported as IThumbnailReader, so the
    /// previews generator reads the thumbnails of ".max" files through it.
    /// </summary>
    [Export(typeof(IThumbnailReader))]
    public class MaxFileReader : IMaxFileReader, IThumbnailReader
    {
        #region Ctor...
        public MaxFileReader()
        {
            // SupportsExtension compares against its own ".max" literal rather than this list, so
            // adding an extension means changing both.
            SupportedExtensions = new[] { ".max" };
        }
        #endregion

        public IEnumerable<string> SupportedExtensions { get; private set; }

        public bool SupportsExtension(string extension)
        {
            // Case-insensitive, so ".MAX" is accepted; a null extension gives false.
            return string.Equals(extension, ".max", StringComparison.OrdinalIgnoreCase);
        }

        #region Thumbnail...
        public bool ReadThumbnail(string filePath, out BitmapSource thumbnail)
        {
            thumbnail = null;
            byte[] thumbBytes = null;

            try
            {
                using (var compoundFile = RootStorage.OpenRead(filePath))
                    thumbBytes = CompoundFileReader.ReadThumbnail(compoundFile);
            }
            catch (Exception ex)
            {
                // I/O, access and out-of-memory errors reach the caller. Any other failure while
                // opening or reading, such as an unreadable compound file, is reported as false.
                if (ex is IOException || ex is UnauthorizedAccessException || ex is OutOfMemoryException)
                    throw;

                return false;
            }

            if (thumbBytes == null)
                return false;

            thumbnail = MaxFilePreview.CreateBitmapSource(thumbBytes);
            // Also false when the bytes were found but CreateBitmapSource could not turn them into
            // an image.
            return thumbnail != null;
        }
        public bool ReadThumbnail(Stream stream, out BitmapSource thumbnail)
        {
            thumbnail = null;
            byte[] thumbBytes = null;

            // thumbBytes is captured by the callback and stays null if the callback never sets it,
            // which then yields false.
            CompoundFileReader.OpenCompoundFileForReading(stream, compoundFile =>
            {
                thumbBytes = CompoundFileReader.ReadThumbnail(compoundFile);
            });

            if (thumbBytes == null)
                return false;

            thumbnail = MaxFilePreview.CreateBitmapSource(thumbBytes);
            return thumbnail != null;
        }

        #endregion

        #region IThumbnailReader...
        public bool CanReadFromStream
        {
            get { return true; }
        }

        /// <summary>
        /// Nothing to set up: the reader holds no state besides its extension list.
        /// </summary>
        public void Initialize(IApplicationContext context)
        {
        }

        /// <summary>
        /// The scene keeps one thumbnail, so the requested size is not used.
        /// </summary>
        public bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail)
        {
            return ReadThumbnail(filePath, out thumbnail);
        }

        public bool ReadThumbnail(Stream stream, ThumbnailSize size, out BitmapSource thumbnail)
        {
            return ReadThumbnail(stream, out thumbnail);
        }

        public bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail)
        {
            BitmapSource bitmapSource;
            // ToBitmap is only called after a successful read, so bitmapSource is never null here.
            thumbnail = ReadThumbnail(filePath, out bitmapSource) ? bitmapSource.ToBitmap() : null;
            return thumbnail != null;
        }

        public bool ReadThumbnail(Stream stream, ThumbnailSize size, out Bitmap thumbnail)
        {
            BitmapSource bitmapSource;
            thumbnail = ReadThumbnail(stream, out bitmapSource) ? bitmapSource.ToBitmap() : null;
            return thumbnail != null;
        }
        #endregion

        #region File Version...
        public bool ReadFileVersion(string filePath, out MaxFileVersion version)
        {
            version = MaxFileVersion.Empty;
            // Only the first four docparts are fetched. An empty result returns false and leaves
            // version as Empty.
            var docparts = CompoundFileReader.GetFirstNDocpartsFromCompoundFile(filePath, numParts: 4);
            if (docparts.Count == 0)
                return false;

            return CompoundFileReader.TryReadVersionFromProps(docparts, out version);
        }
        public bool ReadFileVersion(Stream stream, out MaxFileVersion version)
        {
            version = MaxFileVersion.Empty;
            var docparts = CompoundFileReader.GetFirstNDocpartsFromCompoundFile(stream, numParts: 4);
            if (docparts.Count == 0)
                return false;

            return CompoundFileReader.TryReadVersionFromProps(docparts, out version);
        }
        #endregion

        #region Renderer...
        public ReadRendererResult ReadAssignedRenderer(string filePath)
        {
            using (var compoundFile = RootStorage.OpenRead(filePath))
                return CompoundFileReader.ReadAssignedRenderer(compoundFile);
        }
        public ReadRendererResult ReadAssignedRenderer(Stream stream)
        {
            return CompoundFileReader.OpenCompoundFileForReading(stream, cf => CompoundFileReader.ReadAssignedRenderer(cf));
        }

        #endregion

        #region MaxFileInfo Reader...
        public MaxFileInfo ReadMaxFileInfo(string filePath)
        {
            // Ten docparts are fetched and passed on without an emptiness check, so handling an
            // empty list is left to ReadMaxFileInfo.
            var docparts = CompoundFileReader.GetFirstNDocpartsFromCompoundFile(filePath, numParts: 10);
            return CompoundFileReader.ReadMaxFileInfo(docparts);
        }
        public MaxFileInfo ReadMaxFileInfo(Stream stream)
        {
            var docparts = CompoundFileReader.GetFirstNDocpartsFromCompoundFile(stream, numParts: 10);
            return CompoundFileReader.ReadMaxFileInfo(docparts);
        }
        #endregion

        #region Asset Reader...

        public IEnumerable<AssetMetaData> ReadAssets(string filePath)
        {

            using (var cf = RootStorage.OpenRead(filePath))
            {
                // A file without an asset metadata stream yields an empty sequence rather than
                // null.
                var fileAssetMetadataStream = AssetMetaDataUtil.FindFileAssetMetadataStream(cf);
                if (fileAssetMetadataStream == null)
                    return Enumerable.Empty<AssetMetaData>();

                return ReadAssets(cf, fileAssetMetadataStream);
            }
        }
        public IEnumerable<AssetMetaData> ReadAssets(Stream stream)
        {
            return CompoundFileReader.OpenCompoundFileForReading(stream, cf =>
            {
                var fileAssetMetadataStream = AssetMetaDataUtil.FindFileAssetMetadataStream(cf);
                if (fileAssetMetadataStream == null)
                    return Enumerable.Empty<AssetMetaData>();

                return ReadAssets(cf, fileAssetMetadataStream);
            });
        }

        private IEnumerable<AssetMetaData> ReadAssets(RootStorage cf, CfbStream fileAssetMetadataStream)
        {
            var assetList = AssetMetaDataUtil.ReadAssetsFromCFStream(fileAssetMetadataStream);

            //Get the render output filename for reading this value;
            cf.TryOpenStream(NPOI.HPSF.DocumentSummaryInformation.DEFAULT_STREAM_NAME, out var docParts);
            if (docParts != null)
            {
                string rendererOutput = null;
                var propertySet = new NPOI.HPSF.PropertySet(docParts.GetData());
                NPOI.HPSF.DocumentSummaryInformation dsi = new NPOI.HPSF.DocumentSummaryInformation(propertySet);
                // NUL characters are removed from the decoded docparts, so the pattern below can
                // match the labels as unbroken text.
                string docPartsText = System.Text.Encoding.UTF8.GetString(dsi.Docparts, 0, dsi.Docparts.Length).Replace("\0", "");
                if (docPartsText.Contains("Render Output"))
                {
                    System.Text.RegularExpressions.Regex filenameRegex = new System.Text.RegularExpressions.Regex(@"(Render Output=)([^$\u001C]+).*(\$*Render Output Gamma)");
                    var match = filenameRegex.Match(docPartsText);
                    if (match.Success)
                    {
                        rendererOutput = match.Groups[2].Value;
                    }
                }

                // When no output name was found, rendererOutput is null and Equals never matches.
                // At most one asset, the first with that name in any case, gets the flag.
                var renderOutputAsset = assetList.FirstOrDefault(asset => asset.FileName.Equals(rendererOutput, StringComparison.OrdinalIgnoreCase));
                if (renderOutputAsset != null)
                    renderOutputAsset.IsRenderOutput = true;
            }

            return assetList;
        }

        #endregion

        #region Update Asset SetReferencedMapPaths...

        /// <summary>
        /// Updates the existing assets from file
        /// This also removes assets which doesn't any path anymore
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="destFilePath"></param>
        /// <param name="bitmapAssets"></param>
        public bool SetReferencedMapPaths(string filePath, string destFilePath, IEnumerable<AssetMetaData> bitmapAssets)
        {
            // Returns false when the source cannot be opened or has no asset metadata stream.
            // Returns true without writing destFilePath when nothing differs; otherwise returns
            // whether the save succeeded.
            RootStorage cf = null;
            CfbStream fileAssetMetadataStream = null;
            try
            {
                // Opened over a copy in memory, so the changes reach destFilePath only.
                var memory = new MemoryStream();
                using (var source = File.OpenRead(filePath))
                    source.CopyTo(memory);
                cf = RootStorage.Open(memory);
                fileAssetMetadataStream = AssetMetaDataUtil.FindFileAssetMetadataStream(cf);
            }
            catch (Exception)
            {
                //Make sure the file is closed 
                cf?.Dispose();
                return false;
            }

            if (fileAssetMetadataStream == null)
            {
                cf.Dispose();
                return false;
            }

            var oldAssets = AssetMetaDataUtil.ReadAssetsFromCFStream(fileAssetMetadataStream);

            // Changed when an asset with the same Guid has a different file name (ignoring case),
            // or when the counts differ. Example: three stored assets and two given assets count
            // as changed even if every name matches.
            var changed = oldAssets.Any(asset => bitmapAssets.Any(newasset => newasset.Guid == asset.Guid && !string.Equals(newasset.FileName, asset.FileName, StringComparison.OrdinalIgnoreCase)))
                        || oldAssets.Count != bitmapAssets.Count();

            if (!changed)
            {
                cf.Dispose();
                return true;
            }

            // Write all the assets to stream
            using (var memoryStream = new MemoryStream())
            {
                // Each stored asset is written back in its stored order. Given assets whose Guid
                // is not stored are not added, so only existing entries can change.
                foreach (var asset in oldAssets)
                {
                    var newassetItem = bitmapAssets.FirstOrDefault(ba => ba.Guid == asset.Guid);

                    if (newassetItem == null)
                    {
                        //Write a dummy asset
                        var isVersion3 = asset is AssetMetaData3;
                        // A missing asset becomes an empty entry sized by its Guid bytes, with the
                        // same version-3 layout as the old entry, so the number of entries in the
                        // stream stays the same.
                        AssetMetaDataUtil.WriteEmptyAssetToStream(memoryStream, asset.Guid.ToByteArray().Length, isVersion3);
                        continue;
                    }

                    AssetMetaDataUtil.WriteAssetMetadataToStream(memoryStream, newassetItem);
                }

                // Replaces the whole content of the metadata stream with the rebuilt entries.
                fileAssetMetadataStream.SetData(memoryStream.ToArray());
            }

            //Save the compound file to the destination path
            try
            {
                // Writes the modified in-memory compound file to destFilePath. A failure here
                // returns false, and destFilePath may then be incomplete.
                cf.SwitchTo(destFilePath);
            }
            catch (Exception)
            {
                //Pitty if saving throws an exception then I must close the file again because I can't be sure, what the outcome is
                cf.Dispose();
                return false;
            }

            cf.Dispose();
            return true;
        }
        #endregion

        public void UpdateAssetsInFile(string fileFullPath, IEnumerable<AssetMetaData> assets)
        {
            // Unlike SetReferencedMapPaths, this and DeleteAssetsFromFile take no destination path
            // and hand all the work to AssetMetaDataUtil.
            AssetMetaDataUtil.UpdateAssetsInFile(fileFullPath, assets);
        }

        public void DeleteAssetsFromFile(string fileFullPath, IEnumerable<AssetMetaData> assetsToDelete)
        {
            AssetMetaDataUtil.DeleteAssetsFromFile(fileFullPath, assetsToDelete);
        }
    }
}
