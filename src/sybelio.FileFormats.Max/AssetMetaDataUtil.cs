/*
 * Reads and rewrites the file-asset table that a compound file keeps in a stream named
 * FileAssetMetaData2 or FileAssetMetaData3. Each entry is a 16-byte GUID followed by
 * length-prefixed UTF-16 strings: type and file name, plus a resolved file name in the version 3
 * layout. The update and delete methods open the file in transacted mode, locate the stream and
 * parse it in full. Only when some entry really changes do they build a new byte image in the same
 * entry order, swap it into the stream and commit. The stream's last character picks the layout
 * for every entry in it.
 */
using OpenMcdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Sybelio.FileFormats.Max
{
    internal class AssetMetaDataUtil
    {
        private const string FileAssetMetadata2StreamName = "FileAssetMetaData2";
        private const string FileAssetMetadata3StreamName = "FileAssetMetaData3";
        /// <summary>
        /// Matches the byte length of Guid.ToByteArray. The file-name size reads use the same
        /// 4-byte width as TypeSizeSize, written as a literal.
        /// </summary>
        private const int    GuidSize = 16;
        private const int    TypeSizeSize = 4;
        /// <summary>
        /// Every string is stored with one UTF-16 zero character after it, which the stored length
        /// does not count.
        /// </summary>
        private const string StringTrailingDelimiter = "\0";

        /// <summary>
        /// Returns without writing anything when no given asset has a GUID that is in the file with
        /// a different file name. Given assets whose GUIDs are not in the file are never added.
        /// </summary>
        public static void UpdateAssetsInFile(string fileFullPath, IEnumerable<AssetMetaData> assets)
        {
            RootStorage compoundFile = null;

            using (compoundFile = RootStorage.Open(fileFullPath, FileMode.Open, StorageModeFlags.Transacted))
            {
                var assetsStream = FindFileAssetMetadataStream(compoundFile);
                if (assetsStream == null)
                    throw new Exception(string.Format("Cannot find assets stream in {0}", fileFullPath));

                var fileAssets = ReadAssetsFromCFStream(assetsStream);

                // Check if the any of the given assets has the same GUID but different filename
                var settingNewFileNames =
                    fileAssets.Any(asset => assets.Any(newasset => newasset.Guid == asset.Guid && !string.Equals(newasset.FileName, asset.FileName, StringComparison.OrdinalIgnoreCase)));

                // if so then rewrite the entire stream
                if (settingNewFileNames)
                {
                    using (var stream = new MemoryStream())
                    {
                        foreach (var asset in fileAssets)
                        {
                            // If several given assets share a GUID, only the first one is used for
                            // the rewrite.
                            var newasset = assets.FirstOrDefault(ba => ba.Guid == asset.Guid);
                            if (newasset != null && !string.Equals(newasset.FileName, asset.FileName, StringComparison.OrdinalIgnoreCase))
                                 WriteAssetMetadataToStream(stream, newasset);
                            else WriteAssetMetadataToStream(stream, asset);
                        }

                        // The stream is replaced whole with the new image, so entries that are not
                        // changed are copied across from their parsed values.
                        assetsStream.SetData(stream.ToArray());
                    }

                    // In transacted mode the file on disk changes only on Commit. Disposing
                    // without it leaves the file as it was.
                    compoundFile.Commit();
                }
            }
        }

        /// <summary>
        /// Matched entries are overwritten in place with a blank entry rather than removed, so the
        /// entry count and order stay the same. Nothing is written if no GUID matches.
        /// </summary>
        public static void DeleteAssetsFromFile(string fileFullPath, IEnumerable<AssetMetaData> assetsToDelete)
        {
            RootStorage compoundFile = null;

            using (compoundFile = RootStorage.Open(fileFullPath, FileMode.Open, StorageModeFlags.Transacted))
            {
                var assetsStream = FindFileAssetMetadataStream(compoundFile);
                if (assetsStream == null)
                    throw new Exception(string.Format("Cannot find assets stream in {0}", fileFullPath));

                var fileAssets = ReadAssetsFromCFStream(assetsStream);

                // Check if any of the given assets has the same GUID as an asset in the file
                var deletingFileNames =
                    fileAssets.Any(fileasset => assetsToDelete.Any(delasset => delasset.Guid == fileasset.Guid));

                // if so then rewrite the entire stream
                if (deletingFileNames)
                {
                    using (var stream = new MemoryStream())
                    {
                        foreach (var fileAsset in fileAssets)
                        {
                            var delasset = assetsToDelete.FirstOrDefault(ba => ba.Guid == fileAsset.Guid);
                            if (delasset != null)
                            {
                                // Issue in 3ds Max 2017, if not successully resolving an asset, it writes AssetMetaData2 despite the minimum version of max at that time being AssetMetaData3
                                // Setting it to null instead of empty strings for the file names will still result in an AssetMetaData2 entry
                                // Therefore fairly easy to identify and remove it
                                var isAssetMetaData3 = fileAsset is AssetMetaData3;
                                // The blank entry takes the layout of the entry it replaces. A
                                // version 3 blank is 16 + 3 × 6 = 34 bytes, and a version 2 blank
                                // is 28.
                                WriteEmptyAssetToStream(stream, fileAsset.Guid.ToByteArray().Length, isAssetMetaData3);
                            }
                            else
                                WriteAssetMetadataToStream(stream, fileAsset);
                        }

                        assetsStream.SetData(stream.ToArray());
                    }

                    compoundFile.Commit();
                }
            }
        }

        /// <summary>
        /// Copies the whole stream into memory and parses entries one after another until the
        /// position reaches the end. Every entry is parsed with the layout chosen by the stream's
        /// name.
        /// </summary>
        internal static IList<AssetMetaData> ReadAssetsFromCFStream(CfbStream cfstream)
        {
            var assetMetaDataList = new List<AssetMetaData>();

            using (var stream = new MemoryStream(cfstream.GetData()))
            {
                while (stream.Position < stream.Length)
                {
                    var assetMetaData = ReadAssetMetadataFromStream(stream, cfstream.EntryInfo.Name);

                    if (assetMetaData != null)
                        assetMetaDataList.Add(assetMetaData);
                }
            }

            return assetMetaDataList;
        }

        /// <summary>
        /// Uses the last character of the stream name: FileAssetMetaData2 gives the version 2
        /// layout and FileAssetMetaData3 the version 3 layout. Any other name gives null.
        /// </summary>
        internal static AssetMetaData ReadAssetMetadataFromStream(Stream stream, string name)
        {
            if (name[name.Length - 1] == '2')
                return ReadAssetMetadata2FromStream(stream);
            if (name[name.Length - 1] == '3')
                return ReadAssetMetadata3FromStream(stream);
            return null;
        }

        internal static AssetMetaData ReadAssetMetadata2FromStream(Stream stream)
        {
            var guid         = ReadGuid(stream, GuidSize);
            var typeSize     = ReadSize(stream, TypeSizeSize);
            var type         = ReadString(stream, typeSize);
            var filenameSize = ReadSize(stream, 4);
            var filename     = ReadString(stream, filenameSize);

            // Version 2 entries have no render-output data, so the flag is always false here.
            return new AssetMetaData(guid, type, filename, false);
        }

        internal static AssetMetaData3 ReadAssetMetadata3FromStream(Stream stream)
        {
            var guid                     = ReadGuid(stream, GuidSize);
            var typeSize                 = ReadSize(stream, TypeSizeSize);
            var type                     = ReadString(stream, typeSize);
            var filenameSize             = ReadSize(stream, 4);
            var filename                 = ReadString(stream, filenameSize);
            var resolveFileNameSize      = ReadSize(stream, 4);
            var resolveFileName          = ReadString(stream, resolveFileNameSize);

            return new AssetMetaData3(guid, type, filename, resolveFileName, false);
        }

        /// <summary>
        /// Writes the layout that matches the object's runtime type rather than the stream's name.
        /// A resolved file name is written only for AssetMetaData3.
        /// </summary>
        internal static void WriteAssetMetadataToStream(Stream stream, AssetMetaData asset)
        {
            // Trailig delimeters are already added by the method in writing the size of the string to the stream
            var guid      = asset.Guid.ToByteArray();
            var assetMD3  = asset as AssetMetaData3;

            stream.Write(guid, 0, guid.Length);

            WriteString(stream, asset.Type);
            WriteString(stream, asset.FileName);

            if (assetMD3 != null)
                WriteString(stream, assetMD3.ResolvedFileName);
        }

        /// <summary>
        /// Writes a zeroed GUID and empty strings. Each empty string takes 6 bytes: a zero count
        /// and then the two-byte terminator.
        /// </summary>
        internal static void WriteEmptyAssetToStream(Stream stream, int guidSize, bool isAssetMetaData3)
        {
            var guidBytes = new byte[guidSize];
            for (var i = 0; i < guidBytes.Length; i++)
                guidBytes[i] = 0;

            stream.Write(guidBytes, 0, guidBytes.Length);

            WriteString(stream, string.Empty);
            WriteString(stream, string.Empty);

            if (isAssetMetaData3)
                WriteString(stream, string.Empty);
        }

        /// <summary>
        /// Checks every entry in the storage. If both stream names exist, the one enumerated last
        /// is returned, and null is returned when neither is found.
        /// </summary>
        internal static CfbStream FindFileAssetMetadataStream(Storage storage)
        {
            CfbStream found = null;

            foreach (var cfi in storage.EnumerateEntries())
            {
                if (cfi.Name == FileAssetMetadata2StreamName || cfi.Name == FileAssetMetadata3StreamName)
                    found = storage.OpenStream(cfi.Name);
            }

            return found;
        }

        #region Helper Reading Methods

        private static Guid ReadGuid(Stream stream, int guidSize)
        {
            var buffer = new byte[guidSize];
            stream.Read(buffer, 0, guidSize);
            return new Guid(buffer);
        }

        /// <summary>
        /// Decodes the bytes with BitConverter, which uses the machine's byte order.
        /// </summary>
        private static int ReadSize(Stream stream, int byteSize)
        {
            var IntArray = new byte[byteSize];
            stream.Read(IntArray, 0, byteSize);
            return BitConverter.ToInt32(IntArray, 0);
        }

        private static string ReadString(Stream stream, int size)
        {
                              // add one because we are excluding the trailing zero from the size
            var remaining = stream.Length - stream.Position;
            // The size is widened to long before the arithmetic so that a very large count cannot
            // overflow. For example, size 3 needs (3+1)×2 = 8 bytes, so a stream with only 6 bytes
            // left throws here.
            if (size < 0 || ((long)size + 1) * 2 > remaining)
                throw new InvalidDataException(string.Format("Invalid string size {0} in asset metadata stream", size));

            var byteSize = (size + 1) * 2;
            var stringArray = new byte[byteSize];
            stream.Read(stringArray, 0, byteSize);
            // Encoding.Unicode is UTF-16 little-endian. For example, 8 bytes decode to "abc\0",
            // and the terminator is then removed.
            var temp = Encoding.Unicode.GetString(stringArray);

            // remove trailing zero byte
            if (temp.EndsWith(StringTrailingDelimiter))
                return temp.Remove(temp.Length - 1);
            return temp;
        }

        private static void WriteString(Stream stream, string value)
        {
            // The count is the number of characters without the terminator. For example, "abc" is
            // written as 3 and then 8 bytes of UTF-16 data, matching what ReadString expects.
            var size = BitConverter.GetBytes(value.Length);
            stream.Write(size, 0, size.Length);
            var stringByteArray = Encoding.Unicode.GetBytes(value + StringTrailingDelimiter);
            stream.Write(stringByteArray, 0, stringByteArray.Length);
        }

        #endregion
    }
}
