/*
 * Reads file and directory metadata without throwing. On failure it logs a warning and returns a
 * fallback of 0 or DateTime.MinValue. The file readers use a bool result with an out value, while
 * the directory readers return the value directly, so for directories MinValue is the only sign of
 * failure. The file also provides null-or-empty checks for the path value types and converts
 * string sequences into them.
 */
using sybelio.Diagnostics;
using sybelio.IO;
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Connecter
{
    public static class IOExtensions
    {
        public static bool TryGetLength(this IFileInfo fileInfo, out long length)
        {
            // On failure the out value is 0, which looks like an empty file. Only the bool result
            // tells the two apart.
            try
            {
                length = fileInfo.Length;
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Cannot get length for file {0}", fileInfo.FullName));
            }

            length = 0;
            return false;
        }

        public static bool TryGetCreationTime(this IFileInfo fileInfo, out DateTime creationTime)
        {
            try
            {
                creationTime = fileInfo.CreationTime;
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Cannot get CreationTime for file {0}", fileInfo.FullName));
            }

            // The out value is MinValue whenever the property getter threw.
            creationTime = DateTime.MinValue;
            return false;
        }

        public static bool TryGetLastAccessTime(this IFileInfo fileInfo, out DateTime lastAccessTime)
        {
            try
            {
                lastAccessTime = fileInfo.LastAccessTime;
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Cannot get LastAccessTime for file {0}", fileInfo.FullName));
            }

            lastAccessTime = DateTime.MinValue;
            return false;
        }

        public static bool TryGetLastWriteTime(this IFileInfo fileInfo, out DateTime lastWriteTime)
        {
            try
            {
                lastWriteTime = fileInfo.LastWriteTime;
                return true;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Cannot get LastWriteTime for file {0}", fileInfo.FullName));
            }

            lastWriteTime = DateTime.MinValue;
            return false;
        }

        /// <summary>
        /// Unlike the file readers, failure here shows only as DateTime.MinValue.
        /// </summary>
        public static DateTime TryGetLastWriteTime(this IDirectoryInfo directoryInfo)
        {
            try
            {
                return directoryInfo.LastWriteTime;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Cannot get LastWriteTime for directory {0}", directoryInfo.FullName));
            }

            return DateTime.MinValue;
        }
        /// <summary>
        /// Same pattern as the directory LastWriteTime reader: the exception is logged and MinValue
        /// is returned.
        /// </summary>
        public static DateTime TryGetCreationTime(this IDirectoryInfo directoryInfo)
        {
            try
            {
                return directoryInfo.CreationTime;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Cannot get CreationTime for directory {0}", directoryInfo.FullName));
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// These overloads repeat the directory readers for System.IO.DirectoryInfo, for code that
        /// does not use the IDirectoryInfo abstraction.
        /// </summary>
        public static DateTime TryGetLastWriteTime(this System.IO.DirectoryInfo directoryInfo)
        {
            try
            {
                return directoryInfo.LastWriteTime;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Cannot get LastWriteTime for directory {0}", directoryInfo.FullName));
            }

            return DateTime.MinValue;
        }

        public static DateTime TryGetCreationTime(this System.IO.DirectoryInfo directoryInfo)
        {
            try
            {
                return directoryInfo.CreationTime;
            }
            catch (Exception ex)
            {
                Log.Warn(ex, string.Format("Cannot get CreationTime for directory {0}", directoryInfo.FullName));
            }

            return DateTime.MinValue;
        }

        #region io path functions
        //
        // NullOrEmpty
        public static bool IsNullOrEmpty(this FilePath filePath)
        {
            // True for null or for a value equal to FilePath.Empty under that type's == operator.
            // The overloads below apply the same rule to each of the other path types.
            return (filePath == null) || (filePath == FilePath.Empty);
        }

        public static bool IsNullOrEmpty(this DirectoryPath directoryPath)
        {
            return (directoryPath == null) || (directoryPath == DirectoryPath.Empty);
        }

        public static bool IsNullOrEmpty(this FileName fileName)
        {
            return (fileName == null) || (fileName == FileName.Empty);
        }

        public static bool IsNullOrEmpty(this FileExtension fileExtension)
        {
            return (fileExtension == null) || (fileExtension == FileExtension.Empty);
        }

        public static bool IsNullOrEmpty(this DirectoryName directoryName)
        {
            return (directoryName == null) || (directoryName == DirectoryName.Empty);
        }

        //
        // Misc Convertions
        public static IEnumerable<DirectoryPath> ToDirectoryPaths(this IEnumerable<string> paths)
        {
            // ToArray creates all values immediately, so an exception from Create surfaces here
            // and not later during enumeration.
            return paths.Select(p => DirectoryPath.Create(p)).ToArray();
        }

        public static IEnumerable<FilePath> ToFilePaths(this IEnumerable<string> paths)
        {
            return paths.Select(p => FilePath.Create(p)).ToArray();
        }

        /// <summary>
        /// This and the next two methods perform the same conversion and differ only in the
        /// collection type they return.
        /// </summary>
        public static IEnumerable<FileExtension> ToFileExtensions(this IEnumerable<string> extensions)
        {
            return extensions.Select(p => FileExtension.Create(p)).ToArray();
        }
        
        public static FileExtension[] ToFileExtensionsArray(this IEnumerable<string> extensions)
        {
            return extensions.Select(p => FileExtension.Create(p)).ToArray();
        }

        public static ImmutableArray<FileExtension> ToFileExtensionsImmutableArray(this IEnumerable<string> extensions)
        {
            return extensions.Select(p => FileExtension.Create(p)).ToImmutableArray();
        }

        public static string ToFileBrowserFilterString(this IEnumerable<FileExtension> fileExtensions)
        {
            // Passes the raw Value strings of the extensions to StringUtil.
            return StringUtil.ToFileBrowserFilterString(fileExtensions.Select(e => e.Value).ToArray());
        }

        #endregion
    }
}
