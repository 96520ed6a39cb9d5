/*
 * Reads metadata from compound files (OLE structured storage), using OpenMcdf for the storage and
 * NPOI's HPSF property sets for parsing. The thumbnail comes from the summary information stream.
 * The text "docparts" come from the document summary information stream and feed the version,
 * scene statistics and renderer readers. A typical caller first collects the first N docparts into
 * a list, then passes that list to ReadMaxFileInfo or TryReadVersionFromProps. The stream-based
 * overloads open with LeaveOpen, so the caller keeps ownership of its stream.
 */
using NPOI.HPSF;
using OpenMcdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Version = System.Version;

namespace Sybelio.FileFormats.Max
{
    public static class CompoundFileReader
    {
        /// <summary>
        /// The callback gets the opened storage and must not keep it, because the storage is
        /// disposed as soon as the callback returns or throws.
        /// </summary>
        public static void OpenCompoundFileForReading(Stream stream, Action<RootStorage> action)
        {
            using (var cf = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
            {
                try
                {
                    action(cf);
                }
                finally
                {
                    cf.Dispose();
                }
            }
        }

        public static TResult OpenCompoundFileForReading<TResult>(Stream stream, Func<RootStorage, TResult> action)
        {
            using (var cf = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
            {
                try
                {
                    return action(cf);
                }
                finally
                {
                    cf.Dispose();
                }
            }
        }

        public static byte[] ReadThumbnail(RootStorage compoundFile)
        {
            // A missing stream is a data fault, not an IO one: the path reader then reports no thumbnail.
            if (!compoundFile.TryOpenStream(SummaryInformation.DEFAULT_STREAM_NAME, out var thumb_summmaryinfostream))
                throw new InvalidDataException("The file has no summary information stream");
            // The thumbnail comes back as raw bytes; MaxFilePreview is what turns such bytes into
            // an image.
            var summaryPropertySet = new PropertySet(thumb_summmaryinfostream.GetData());
            var summaryInfo = new SummaryInformation(summaryPropertySet);
            return summaryInfo.Thumbnail;
        }

        public static List<string> GetFirstNDocpartsFromCompoundFile(Stream stream, int numParts)
        {
            var props = new List<string>();
            using (var cf = RootStorage.Open(stream, StorageModeFlags.LeaveOpen))
            {
                try
                {
                    GetFirstNDocpartsFromCompoundFile(cf, numParts, props);
                }
                finally
                {
                    cf.Dispose();
                }
            }
            return props;
        }

        public static List<string> GetFirstNDocpartsFromCompoundFile(string filePath, int numParts)
        {
            var props = new List<string>();
            // OpenRead opens the file only for reading, and the file is released when the storage
            // is disposed.
            using (var cf = RootStorage.OpenRead(filePath))
            {
                GetFirstNDocpartsFromCompoundFile(cf, numParts, props);
            }

            return props;
        }

        /// <summary>
        /// Adds the parts to the caller's list, so parts already in the list stay ahead of the new
        /// ones. A missing document summary stream is not handled here.
        /// </summary>
        public static void GetFirstNDocpartsFromCompoundFile(RootStorage compundFile, int numParts, List<string> props)
        {
            var streamDocSummaryInfo = compundFile.OpenStream(DocumentSummaryInformation.DEFAULT_STREAM_NAME);
            var docSummaryPropertySet = new PropertySet(streamDocSummaryInfo.GetData());
            var docSummaryInfo = new DocumentSummaryInformation(docSummaryPropertySet);
            // The first 4 bytes of the docpart blob are skipped. Each part is then read as a
            // 4-byte length followed by that many bytes.
            var start = 4; // docpart sizeinbytes is actially in 1 byte blocks,2 byte chars counting from the back
            for (var i = 0; i < numParts; i++)
            {
                // For example, with a length of 10 read at offset 4, start becomes 8, the text is
                // bytes 8 to 17, and the next length is read at offset 18.
                var partLength = BitConverter.ToInt32(docSummaryInfo.Docparts, start);
                start += 4;
                // If a length runs past the end of the blob, the method stops and keeps only the
                // parts read so far.
                if ((partLength + start) > docSummaryInfo.Docparts.Length)
                    return; // something went wrong 
                // The bytes are decoded as UTF-8 and the zero bytes are removed, which strips the
                // zero half of each two-byte character.
                var text = Encoding.UTF8.GetString(docSummaryInfo.Docparts, start, partLength).Replace("\0", "");
                props.Add(text);
                start += partLength;
            }
        }

        public static ReadRendererResult ReadAssignedRenderer(RootStorage compoundFile)
        {
            var streamDocSummaryInfo = compoundFile.OpenStream(DocumentSummaryInformation.DEFAULT_STREAM_NAME);
            var docSummaryPropertySet = new PropertySet(streamDocSummaryInfo.GetData());
            var docSummaryInfo = new DocumentSummaryInformation(docSummaryPropertySet);

            var bytesInText = docSummaryInfo.Docparts.Length;
            // is seems the first N parts are the object types in the scene, therefore there is a possibility the renderer's 
            // name is enumerated, making it not very practical to just read the N parts
            var text = Encoding.UTF8.GetString(docSummaryInfo.Docparts, 0, bytesInText).Replace("\0", "");

            if (text.Contains("Renderer Name"))
            {
                // Group 2 is taken greedily. It runs from just after "Renderer Name=" to the last
                // "Animation Start", less at least the one character that the following .+ must
                // match.
                var rendererMatch = Regex.Match(text, @"(Renderer Name=)(.+).+(\$*Animation *Start)");
                if (rendererMatch.Success)
                {
                    var rendererString = rendererMatch.Groups[2].Value;
                    // Takes the first dotted number in the renderer text. For example, "5.10.2" in
                    // the name gives version 5.10.2.
                    var rendererVersionMatch = Regex.Match(rendererString, @"\d+(?:\.\d+)+");
                    // default to null if we can't figure out the version
                    Version version = null;
                    if (rendererVersionMatch.Success)
                    {
                        // If parsing fails, for example with more than four parts, TryParse leaves
                        // version null and the renderer is still returned.
                        Version.TryParse(rendererVersionMatch.Value, out version);
                    }

                    return ReadRendererResult.Successful(DataParser.ParseRenderer(rendererString), version);
                }
            }

            return ReadRendererResult.NotFound;
        }

        /// <summary>
        /// Needs at least 10 parts, with the statistics in parts 4 to 9. Each part is used only if
        /// it contains its keyword, ignoring case, and the value is its last space-separated word.
        /// For example, "Vertices: 1234" gives "1234". Properties whose part fails the check stay
        /// null.
        /// </summary>
        public static MaxFileInfo ReadMaxFileInfo(List<string> props)
        {
            var info = new MaxFileInfo();
            if (props.Count >= 10)
            {
                string[] statInfo;
                if (props[4].IndexOf("vertice", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    statInfo = props[4].Split(' ');
                    info.Vertices = statInfo[statInfo.Length - 1];
                }
                if (props[5].IndexOf("face", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    statInfo = props[5].Split(' ');
                    info.Faces = statInfo[statInfo.Length - 1];
                }
                if (props[6].IndexOf("object", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    statInfo = props[6].Split(' ');
                    info.Objects = statInfo[statInfo.Length - 1];
                }
                if (props[7].IndexOf("shape", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    statInfo = props[7].Split(' ');
                    info.Shapes = statInfo[statInfo.Length - 1];
                }
                if (props[8].IndexOf("light", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    statInfo = props[8].Split(' ');
                    info.Lights = statInfo[statInfo.Length - 1];
                }
                if (props[9].IndexOf("camera", StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    statInfo = props[9].Split(' ');
                    info.Cameras = statInfo[statInfo.Length - 1];
                }
            }
            return info;
        }

        /// <summary>
        /// Prefers part 3 when there are at least four parts and it contains "version". Otherwise
        /// it falls back to part 0, so the list must not be empty.
        /// </summary>
        public static bool TryReadVersionFromProps(List<string> props, out MaxFileVersion version)
        {
            var paramStr = string.Empty;
            
            if (props.Count < 4)
            {
                paramStr = props[0];
            }
            else
            {
                paramStr = props[3];
                if (paramStr.IndexOf("version", StringComparison.CurrentCultureIgnoreCase) < 0)
                    paramStr = props[0];
            }

            return DataParser.TryParseVersion(paramStr, out version);
        }
    }
}
