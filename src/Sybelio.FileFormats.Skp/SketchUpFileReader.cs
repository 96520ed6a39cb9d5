/*
 * Pulls the PNG preview out of a SketchUp file by finding the PNG signature and the end-chunk tag
 * in the raw bytes, then decoding the span between them into a frozen WPF BitmapSource. The
 * path-based BitmapSource overload scans the file in 4096-byte chunks with SearchBytes, which can
 * report a match cut off at a chunk's end so that the next chunk resumes it. Once both file
 * offsets are known, it seeks back and reads the image in one piece. The drawing-bitmap overload
 * wraps that one, and the stream overloads always report no thumbnail.
 */
using Sybelio.FileFormats.Core;
using Sybelio.FileFormats.Core.Utils;
using Sybelio.FileFormats.Thumbnails;
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;

namespace Sybelio.FileFormats.Skp
{
    /// <summary>
    /// The reader is responsible for scanning the file and extracting the thumbnail.
    /// </summary>
    [Export(typeof(IThumbnailReader))]
    public class SketchUpFileReader : IThumbnailReader
    {
        private static readonly int CHUNK_SIZE = 4096;

        /// <summary>
        /// The eight-byte PNG file signature that opens the embedded image.
        /// </summary>
        private static readonly byte[] START_PNG = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
        /// <summary>
        /// The four-byte type tag of the PNG end chunk; the image's last byte lies 8 bytes past its
        /// first byte.
        /// </summary>
        private static readonly byte[] END_PNG = new byte[] { 0x49, 0x45, 0x4E, 0x44 };

        /// <summary>
        /// The file is scanned by path only, so the stream overloads report no thumbnail.
        /// </summary>
        public bool CanReadFromStream
        {
            get { return false; }
        }

        /// <summary>
        /// Extensions supported by this reader
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> SupportedExtensions
        {
            get { return new string[] { ".skp" }; }
        }

        /// <summary>
        /// Called when the application initializes us.
        /// </summary>
        public void Initialize(IApplicationContext context)
        {
        }

        /// <summary>
        /// Reads the thumbnail and returns a drawing bitmap.
        /// </summary>
        public bool ReadThumbnail(string filePath, ThumbnailSize size, out Bitmap thumbnail)
        {
            BitmapSource bitmap = null;
            // Decoding goes through the BitmapSource overload, and only a successful result is
            // converted to a drawing bitmap.
            if (this.ReadThumbnail(filePath, size, out bitmap))
            {
                thumbnail = BitmapUtils.ToBitmap(bitmap);
                return true;
            }
            else
            {
                thumbnail = null;
                return false;
            }
        }

        public bool ReadThumbnail(string filePath, ThumbnailSize size, out BitmapSource thumbnail)
        {
            // If the file is missing or locked, the exception from opening it is not caught here
            // and reaches the caller.
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (BinaryReader reader = new BinaryReader(stream, new ASCIIEncoding()))
            {
                // The FoundPosition variables are offsets inside the current chunk, while
                // startPNGPosition and endPNGPosition are absolute file offsets.
                int startPNGFoundPosition = -1;
                int endPNGFoundPosition = -1;
                int startPNGPosition = -1;
                int endPNGPosition = -1;

                int chunkNumber = 1;

                // Holds how many needle bytes matched up to the end of the chunk when a match is
                // split, or -1.
                int foundPartStart = -1;
                int foundPartEnd = -1;

                // The needle index at which the next chunk's search resumes a split match, or -1
                // for a fresh search.
                int startPNGSearchOffset = -1;
                int endPNGSearchOffset = -1;

                // Keeps the in-chunk offset where a split match began, so it can be restored once
                // the next chunk completes it.
                int startPNGFoundPartPosition = -1;
                int endPNGFoundPartPosition = -1;

                // ReadBytes returns an empty array at end of stream, so an empty file skips the
                // loop and reports no thumbnail.
                byte[] chunk = reader.ReadBytes(CHUNK_SIZE);
                while (chunk.Length > 0)
                {
                    if (startPNGFoundPosition == -1)
                    {
                        startPNGFoundPosition = SearchBytes(chunk, START_PNG, startPNGSearchOffset, out foundPartStart);
                        // For example, if the signature's first 3 bytes sit at 4093..4095 of chunk
                        // 1, the position 4093 is stashed and the next search resumes at needle
                        // index 3.
                        if (foundPartStart != -1)
                        {
                            startPNGFoundPartPosition = startPNGFoundPosition;
                            startPNGFoundPosition = -1;
                            startPNGSearchOffset = foundPartStart;
                        }
                        // A resumed match that completes returns 0, so the start lies in the
                        // previous chunk: (2 - 2) * 4096 + 4093 = 4093.
                        if (startPNGSearchOffset != -1 && startPNGFoundPosition == 0)
                        {
                            startPNGFoundPosition = startPNGFoundPartPosition;
                            startPNGSearchOffset = -1;

                            startPNGPosition = (chunkNumber - 2) * CHUNK_SIZE + startPNGFoundPosition;
                        }
                        else
                        {
                            // This also runs when nothing was found and gives a meaningless value;
                            // the found-position checks below keep it from being used.
                            startPNGPosition = (chunkNumber - 1) * CHUNK_SIZE + startPNGFoundPosition;
                        }
                    }

                    // The end tag is searched only after a complete start match, and it is
                    // searched across the whole current chunk.
                    if (startPNGFoundPosition != -1 && foundPartStart == -1)
                    {
                        endPNGFoundPosition = SearchBytes(chunk, END_PNG, endPNGSearchOffset, out foundPartEnd);
                        if (foundPartEnd != -1)
                        {
                            endPNGFoundPartPosition = endPNGFoundPosition;
                            endPNGFoundPosition = -1;
                            endPNGSearchOffset = foundPartEnd;
                        }

                        if (endPNGSearchOffset != -1 && endPNGFoundPosition == 0)
                        {
                            endPNGFoundPosition = endPNGFoundPartPosition;
                            endPNGSearchOffset = -1;

                            endPNGPosition = (chunkNumber - 2) * CHUNK_SIZE + endPNGFoundPosition;
                        }
                        else
                        {
                            endPNGPosition = (chunkNumber - 1) * CHUNK_SIZE + endPNGFoundPosition;
                        }
                    }

                    if (startPNGFoundPosition != -1 && endPNGFoundPosition != -1 && endPNGPosition != -1 && startPNGPosition != -1)
                    {
                        // An end tag that lies earlier in the chunk than the signature gives a
                        // negative length, so the reader gives up.
                        if (endPNGPosition < startPNGPosition)
                        {
                            thumbnail = null;
                            return false;
                        }

                        // The image ends after the end chunk's 4-byte tag and its 4-byte checksum.
                        byte[] pngImage = new byte[endPNGPosition + 8 - startPNGPosition];
                        // The reader has already consumed later chunks, so it seeks back to the
                        // absolute start to read the image contiguously.
                        reader.BaseStream.Seek(startPNGPosition, SeekOrigin.Begin);
                        reader.Read(pngImage, 0, (endPNGPosition + 8 - startPNGPosition));

                        thumbnail = LoadImage(pngImage);
                        return true;
                    }

                    // chunkNumber is 1-based, so chunk n begins at file offset (n - 1) * 4096.
                    chunk = reader.ReadBytes(CHUNK_SIZE);
                    chunkNumber++;

                    // A split match carries over for one chunk only. If it was not split in the
                    // chunk just searched, the resume state is cleared.
                    if (foundPartStart == -1)
                    {
                        startPNGSearchOffset = -1;
                        startPNGFoundPartPosition = -1;
                    }

                    if (foundPartEnd == -1)
                    {
                        endPNGSearchOffset = -1;
                        endPNGFoundPartPosition = -1;
                    }
                }
            }

            thumbnail = null;
            return false;
        }

        public bool ReadThumbnail(Stream stream, ThumbnailSize size, out Bitmap thumbnail)
        {
            thumbnail = null;
            return false;
        }

        public bool ReadThumbnail(Stream stream, ThumbnailSize size, out BitmapSource thumbnail)
        {
            thumbnail = null;
            return false;
        }

        /// <summary>
        /// Returns the first index in haystack where needle matches fully, with foundPart set to
        /// -1. If the match runs into the end of haystack, it returns that index with foundPart set
        /// to the number of bytes matched. Otherwise it returns -1.
        /// </summary>
        private static int SearchBytes(byte[] haystack, byte[] needle, int needleOffset, out int foundPart)
        {
            int len = needle.Length;
            int limit = haystack.Length - 1;
            for (int i = 0; i <= limit; i++)
            {
                int k = 0, total = 0;
                bool stillFound = true;
                // Only at index 0 does a resumed search start partway into the needle, continuing
                // a match split across chunks.
                if (needleOffset != -1 && i == 0)
                {
                    k = needleOffset;
                }

                while (k < len)
                {
                    if (limit < i + k)
                    {
                        break;
                    }

                    // When resuming, k starts at the needle offset but total counts haystack bytes
                    // from 0, so needle[offset + t] is compared with haystack[t].
                    if (needleOffset == -1)
                    {
                        total = k;
                    }

                    if (needle[k] != haystack[i + total])
                    {
                        stillFound = false;
                        break;
                    }

                    k++;
                    total++;
                }

                // When a resumed match completes at index 0, this returns 0, which the caller
                // treats as completing the split match.
                if (k == len)
                {
                    foundPart = -1;
                    return i;
                }
                else
                {
                    // The loop broke because it reached the end of the haystack, not because of a
                    // mismatch, so the match is partial. For example, with limit 4095, i = 4093
                    // and k = 3 satisfy 4095 == 4093 + 3 - 1.
                    if (limit == i + k - 1)
                    {
                        if (stillFound)
                        {
                            foundPart = k;
                            return i;
                        }
                    }
                }
            }
            foundPart = -1;
            return -1;
        }

        /// <summary>
        /// Does the same extraction on the whole file in memory, with no chunking and no split
        /// matches.
        /// </summary>
        public bool ReadThumbnail_OLD(string filePath, ThumbnailSize size, out BitmapSource thumbnail)
        {
            byte[] fileData = File.ReadAllBytes(filePath);
            int startPNG = SearchBytes_OLD(fileData, START_PNG);
            // This finds the first end tag anywhere in the file, independently of where the
            // signature lies.
            int endPNG = SearchBytes_OLD(fileData, END_PNG);
            // The end index marks the first byte of the end marker. Adding 8 takes in the whole
            // marker and the end chunk's 4-byte checksum after it.
            if (startPNG == -1 || endPNG == -1 || endPNG + 8 < startPNG)
            {
                thumbnail = null;
                return false;
            }

            byte[] pngImage = new byte[endPNG + 8 - startPNG];
            Array.Copy(fileData, startPNG, pngImage, 0, endPNG + 8 - startPNG);

            thumbnail = LoadImage(pngImage);
            return true;
        }

        /// <summary>
        /// A plain forward search. The limit stops before the needle could overrun, so only full
        /// matches are returned.
        /// </summary>
        private static int SearchBytes_OLD(byte[] haystack, byte[] needle)
        {
            int len = needle.Length;
            int limit = haystack.Length - len;
            for (int i = 0; i <= limit; i++)
            {
                int k = 0;
                for (; k < len; k++)
                {
                    if (needle[k] != haystack[i + k]) break;
                }
                if (k == len) return i;
            }
            return -1;
        }

        private static BitmapSource LoadImage(byte[] imageData)
        {
            // Null or empty data yields a null image instead of a decode attempt.
            if (imageData == null || imageData.Length == 0) return null;

            var image = new BitmapImage();
            using (var mem = new MemoryStream(imageData))
            {
                mem.Position = 0;
                image.BeginInit();
                // Keeps the PNG's stored pixel format instead of converting it to a default
                // format.
                image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                // OnLoad decodes the whole stream during EndInit, which is what allows the
                // MemoryStream to be disposed right after.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = null;
                image.StreamSource = mem;
                image.EndInit();
            }
            // Freezing makes the image immutable, so it can be handed to other threads.
            image.Freeze();
            return image;
        }
    }
}
