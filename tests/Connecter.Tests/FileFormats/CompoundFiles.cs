using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using OpenMcdf;

namespace Connecter.Tests.FileFormats
{
    /// <summary>
    /// Writes the small compound (OLE) files the reader tests run on.
    /// </summary>
    internal static class CompoundFiles
    {
        public static readonly Guid DocumentSummaryFmtId = new Guid("D5CDD502-2E9C-101B-9397-08002B2CF9AE");
        public const string DocumentSummaryStreamName = "\u0005DocumentSummaryInformation";

        public static string TempPath(string extension)
        {
            return Path.Combine(Path.GetTempPath(), "fmt-" + Guid.NewGuid().ToString("N") + extension);
        }

        public static void Write(string path, IDictionary<string, byte[]> streams)
        {
            using (var root = RootStorage.Create(path))
            {
                foreach (var entry in streams)
                {
                    using (var stream = root.CreateStream(entry.Key))
                        stream.Write(entry.Value, 0, entry.Value.Length);
                }
            }
        }

        public static byte[] ReadStream(string path, string name)
        {
            using (var root = RootStorage.OpenRead(path))
            using (var stream = root.OpenStream(name))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>
        /// A document summary property set holding only the docparts property (PID 13) as a
        /// vector of strings: a count, then each part as a length and its bytes.
        /// </summary>
        public static byte[] DocumentSummaryWithDocparts(params string[] parts)
        {
            var value = new MemoryStream();
            var writer = new BinaryWriter(value);
            writer.Write(0x101E);                 // VT_VECTOR | VT_LPSTR
            writer.Write(parts.Length);
            foreach (var part in parts)
            {
                var bytes = Encoding.UTF8.GetBytes(part);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            while (value.Length % 4 != 0)
                writer.Write((byte)0);

            var propertyBytes = value.ToArray();
            var sectionSize = 8 + 8 + propertyBytes.Length;

            var result = new MemoryStream();
            var w = new BinaryWriter(result);
            w.Write((ushort)0xFFFE);              // byte order
            w.Write((ushort)0);                   // format
            w.Write(0x00020006);                  // OS version
            w.Write(new byte[16]);                // class id
            w.Write(1);                           // one section
            w.Write(DocumentSummaryFmtId.ToByteArray());
            w.Write(48);                          // section offset
            w.Write(sectionSize);
            w.Write(1);                           // one property
            w.Write(13);                          // PID_DOCPARTS
            w.Write(16);                          // its offset in the section
            w.Write(propertyBytes);
            return result.ToArray();
        }

        /// <summary>
        /// One asset entry as 3ds Max stores it: GUID, then type, file name and (version 3)
        /// resolved name, each a character count and UTF-16 text with a trailing zero.
        /// </summary>
        public static byte[] AssetEntry(Guid guid, string type, string fileName, string resolvedFileName)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(guid.ToByteArray());
            foreach (var text in new[] { type, fileName, resolvedFileName })
            {
                if (text == null)
                    continue;
                writer.Write(text.Length);
                writer.Write(Encoding.Unicode.GetBytes(text + "\0"));
            }
            return stream.ToArray();
        }

        public static byte[] Concat(params byte[][] arrays)
        {
            var stream = new MemoryStream();
            foreach (var array in arrays)
                stream.Write(array, 0, array.Length);
            return stream.ToArray();
        }
    }
}
