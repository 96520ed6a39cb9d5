/*
 * Converts paths to a comparison form: lower-case and, for directories, ending in one separator.
 * The Is*Enc checks test for that form, and decoding strips only the trailing separator without
 * restoring case.
 */
using System;
using System.Linq;
using System.IO;
using sybelio.Diagnostics;

namespace Connecter.IO
{
    public static class FileSystemPathEncoder
    {
        public static bool IsFilePathEnc(string filePath)
        {
            return !filePath.Any(c => Char.IsUpper(c));
        }

        public static bool IsDirectoryPathEnc(string directoryPath)
        {
            // Passes c:\data\ and rejects c:\data and a lone separator.
            if (directoryPath.Length > 1)
            {
                if (!directoryPath.Any(c => Char.IsUpper(c)))
                {
                    return directoryPath[directoryPath.Length - 1].Equals(Path.DirectorySeparatorChar);
                }
            }

            return false;
        }

        public static string EncodeFilePath(string filePath)
        {
            return filePath.ToLower();
        }

        public static string EncodeWebResourcePath(string path)
        {
            return path.ToLower();
        }

        /// <summary>
        /// Appends the separator only when missing, so encoding twice changes nothing; the input
        /// must be non-empty.
        /// </summary>
        public static string EncodeDirectoryPath(string directoryPath)
        {
            string pathEnc = directoryPath.ToLower();

            if (pathEnc[pathEnc.Length - 1] == Path.DirectorySeparatorChar)
                return pathEnc;

            return pathEnc + Path.DirectorySeparatorChar;
        }

        public static string DecodeDirectoryPath(string directoryPathEnc)
        {
            if (directoryPathEnc.Length < 2)
                return string.Empty;

            // A separator after the volume separator stays, so c:\ is kept while c:\data\ becomes
            // c:\data.
            if (directoryPathEnc[directoryPathEnc.Length - 1] == Path.DirectorySeparatorChar && directoryPathEnc[directoryPathEnc.Length - 2] != Path.VolumeSeparatorChar)
            {
                return directoryPathEnc.Remove(directoryPathEnc.Length - 1);
            }

            return directoryPathEnc;
        }
    }
}
