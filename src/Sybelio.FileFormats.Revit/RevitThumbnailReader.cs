using System;
using System.IO;

namespace Sybelio.FileFormats.Revit
{
    /// <summary>
    /// Provides access to the thumbnails embedded in Revit files' OLE data.
    /// </summary>
    public class RevitThumbnailReader
    {
        #region Revit File Mapping
        /// <summary>
        /// THIS IS NOT A PUBLIC API. IT IS SUBJECT TO CHANGE IN FUTURE RELEASES
        /// </summary>
        /// <remarks>
        /// Represents the structural map of Revit files as understood by this library
        /// 
        /// Revit Files are stored as Microsoft Compound Document files (that is to say
        /// files that have the internal structure of a file system stored within them).
        /// There, are two types of elements in such a file:
        /// 
        /// 1) Storages (similar to directories in a disk file system)
        /// 2) Streams (similar to files in a disk file system)
        /// </remarks>
        internal struct RevitFileMap
        {
            /// <summary>
            /// THIS IS NOT A PUBLIC API. IT IS SUBJECT TO CHANGE IN FUTURE RELEASES
            /// </summary>
            /// <remarks>
            /// This holds the names of known storages in Revit files. This means that any names
            /// written here are expected to be found in Revit files (i.e. you can attempt to read them).
            /// </remarks>
            internal struct OleStorage
            {
                /// <summary>
                /// <para>IMAGE_STREAM</para>
                /// This is the stream where the image data will be found.
                /// </summary>
                public const string IMAGE_STREAM = "RevitPreview4.0";
            }

            /// <summary>
            /// Markers which denote the presence of a PNG Image blob within a compound
            /// file stream
            /// </summary>
            internal struct PngImageMarker
            {
                /// <summary>
                /// These are the eight bytes of the PNG signature 0x89 'P' 'N' 'G' CR LF SUB LF.
                /// The value 0x0A appears twice, so one constant covers both positions.
                /// </summary>
                public const int MARKER_10 = 0x0A;
                public const int MARKER_13 = 0x0D;
                public const int MARKER_26 = 0x1A;
                public const int MARKER_71 = 0x47;
                public const int MARKER_78 = 0x4E;
                public const int MARKER_80 = 0x50;
                public const int MARKER_137 = 0x89;
            }

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Extracts the PNG file bytes within the Compound File Thumbnail Stream.
        /// </summary>
        /// <param name="filePath">The file path to an RVT or RFA Revit Project File</param>
        /// <param name="thumbStream">A <see cref="Stream"/> that contains the PNG data.</param>
        /// <returns><c>True</c> upon success, otherwise <c>false</c></returns>
        public static bool TryReadToStream(string filePath, out Stream thumbStream)
        {
            thumbStream = null;
            bool result = false;
            try
            {
                // Attempt to get the thumbnail bytes from OLE Metadata
                byte[] thumbnailBytes = OleDataReader.GetBytes(filePath, RevitFileMap.OleStorage.IMAGE_STREAM);
                // An empty preview stream is reported as "no thumbnail" (false) rather than as an
                // error.
                if (thumbnailBytes != null && thumbnailBytes.Length > 0)
                {
                    result = TryReadToStream(thumbnailBytes, out thumbStream);
                }
            }
            catch(Exception ex)
            {
                // Every failure, including a missing preview stream, which GetBytes raises as
                // InvalidDataException, is wrapped again here. So "no preview stream" throws,
                // while "no PNG signature" returns false.
                throw new InvalidDataException("Failed to extract revit thumbnail", ex);
            }

            return result;
        }

        /// <summary>
        /// Extracts the PNG file bytes within the Compound File Thumbnail Stream.
        /// </summary>
        /// <param name="stream">A <see cref="Stream"/> containing an RVT or RFA Revit Project File</param>
        /// <param name="thumbStream">A <see cref="Stream"/> that contains the PNG data.</param>
        /// <returns><c>True</c> upon success, otherwise <c>false</c></returns>
        public static bool TryReadToStream(Stream stream, out Stream thumbStream)
        {
            thumbStream = null;
            bool result = false;
            try
            {
                // Attempt to get the thumbnail bytes from OLE Metadata
                byte[] thumbnailBytes = OleDataReader.GetBytes(stream, RevitFileMap.OleStorage.IMAGE_STREAM);
                if (thumbnailBytes != null && thumbnailBytes.Length > 0)
                {
                    result = TryReadToStream(thumbnailBytes, out thumbStream);
                }
            }
            catch (Exception ex)
            {
                // As with the path overload, a missing preview stream throws rather than returning
                // false.
                throw new InvalidDataException("Failed to extract revit thumbnail", ex);
            }

            return result;
        }
        #endregion

        #region Private Methods
        private static bool TryReadToStream(byte[] thumbnailBytes, out Stream thumbStream)
        {
            thumbStream = null;
            bool result = false;

            // An offset of 0 is also what GetPngOffset returns when nothing is found. A PNG
            // starting at the very first byte is therefore treated as not found.
            int offset = GetPngOffset(thumbnailBytes);
            if (offset > 0)
            {
                // GetUpperBound(0) is the last index (Length - 1), so the +1 below copies from the
                // offset through to the final byte. For example, with 100 bytes and an offset of
                // 20, 80 bytes are copied.
                int length = thumbnailBytes.GetUpperBound(0);
                var pngBytes = new byte[length - offset + 1];

                // Read data into the byte array.
                using (var memoryStream = new MemoryStream(thumbnailBytes))
                {

                    // Everything from the signature to the end of the preview stream is taken,
                    // including any trailing bytes after the PNG data.
                    memoryStream.Position = offset;
                    memoryStream.Read(pngBytes, 0, pngBytes.Length);
                    // The returned stream owns a copy of the bytes, not the input array, and the
                    // caller must dispose it.
                    thumbStream = new MemoryStream(pngBytes);
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the offset position in bytes of the found PNG file 
        /// </summary>
        /// <param name="thumbnailBytes">An array of bytes corresponding to an OLE 
        /// Metadata stream containing a PNG file</param>
        /// <returns>An <c>int</c> containing the offset (in bytes) of the PNG file 
        /// within the OLE stream.</returns>
        /// <remarks>
        /// PNG files have an expected marker signature at the beginning of their data
        /// which is as follows:
        /// 
        /// 137, 80, 78, 71, 13, 10, 26, 10
        /// 
        /// OR in HEX
        /// 
        /// 89 50 4E 47 0D 0A 1A 0A
        /// </remarks>
        private static int GetPngOffset(byte[] thumbnailBytes)
        {
            // This is a single-pass state machine. lastMarker holds the previous signature byte
            // that matched, and headerMarkerFound is cleared when a signature byte arrives out of
            // order.
            bool headerMarkerFound = false;
            int offset = 0;
            int lastMarker = 0;
            using (var memoryStream = new MemoryStream(thumbnailBytes))
            {
                for (int i = 0; i < thumbnailBytes.Length; i++)
                {
                    // ReadByte moves in step with i, so offset = i is the position of the current
                    // byte.
                    int val = memoryStream.ReadByte();
                    // Every 0x89 restarts the match at this position, even partway through a
                    // candidate signature.
                    if (val == RevitFileMap.PngImageMarker.MARKER_137)
                    {
                        // Start found
                        headerMarkerFound = true;
                        offset = i;
                        lastMarker = val;
                        continue;
                    }

                    // PNG File Header found
                    switch (val)
                    {
                        // An out-of-order signature byte only clears the flag. Bytes that are not
                        // in the signature fall to the default case and leave the partial match in
                        // place, so it is not a strict byte-by-byte sequence check.
                        case RevitFileMap.PngImageMarker.MARKER_80: // P
                            if (headerMarkerFound && lastMarker == RevitFileMap.PngImageMarker.MARKER_137)
                            {
                                lastMarker = val;
                            }
                            else
                            {
                                headerMarkerFound = false;
                            }
                            continue;

                        case RevitFileMap.PngImageMarker.MARKER_78: // N
                            if (headerMarkerFound && lastMarker == RevitFileMap.PngImageMarker.MARKER_80)
                            {
                                lastMarker = val;
                            }
                            else
                            {
                                headerMarkerFound = false;
                            }
                            continue;

                        case RevitFileMap.PngImageMarker.MARKER_71: // G
                            if (headerMarkerFound && lastMarker == RevitFileMap.PngImageMarker.MARKER_78)
                            {
                                lastMarker = val;
                            }
                            else
                            {
                                headerMarkerFound = false;
                            }
                            continue;

                        case RevitFileMap.PngImageMarker.MARKER_13: // <CR>
                            if (headerMarkerFound && lastMarker == RevitFileMap.PngImageMarker.MARKER_71)
                            {
                                lastMarker = val;
                            }
                            else
                            {
                                headerMarkerFound = false;
                            }
                            continue;

                        case RevitFileMap.PngImageMarker.MARKER_10: // <LF>
                            // The final LF closes the signature only when it follows SUB. The
                            // check comes before the CR rule because 0x0A occupies both the sixth
                            // and the eighth positions.
                            if (headerMarkerFound && lastMarker == RevitFileMap.PngImageMarker.MARKER_26)
                            {
                                // PNG header found
                                return offset;
                            }

                            if (headerMarkerFound && lastMarker == RevitFileMap.PngImageMarker.MARKER_13)
                            {
                                lastMarker = val;
                            }
                            else
                            {
                                headerMarkerFound = false;
                            }

                            continue;

                        case RevitFileMap.PngImageMarker.MARKER_26: // <SUB>
                            if (headerMarkerFound && lastMarker == RevitFileMap.PngImageMarker.MARKER_10)
                            {
                                lastMarker = val;
                            }
                            else
                            {
                                headerMarkerFound = false;
                            }
                            continue;

                        default:
                            continue;
                    }
                }
            }

            // Zero means no signature was found. Callers test for offset > 0.
            return 0;
        }
        #endregion
    }
}
