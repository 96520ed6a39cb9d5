/*
 * String helpers for Windows-style paths. They validate paths against a character set and define
 * an "encoded" form that is lower-case and, for directories, ends with exactly one separator, so a
 * prefix test works as a containment test. They also extract path segments, join paths, and turn
 * local paths into UNC form using the machine's file shares, which are read over WMI on each call.
 * Shared-folder matching relies on the encoded form. Its trailing separator stops "c:\data" from
 * counting as a parent of "c:\database".
 */
using Connecter.Utils;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;

namespace Connecter.IO
{
    public static class PathUtil
    {
        // ValCore
        #region val core
        public static bool HasInvalidCharsInPath(string value)
        {
            // This checks each character against InvalidPathChars, which also holds '/' and ':'. A
            // full path such as "C:\x" therefore reports true, while backslashes alone never do.
            foreach (var p in value)
            {
                if (InvalidPathChars.Contains(p))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool IsValidFilePath(string filePath)
        {
            // The root must start with two separators (UNC) or end with one. "C:\a.txt" has root
            // "C:\" and passes, "C:a.txt" has root "C:" and fails, and "a.txt" has an empty root
            // and fails.
            string pathRoot = Path.GetPathRoot(filePath);
            if(pathRoot == null || pathRoot.Length == 0 ||
                (!pathRoot.StartsWith(new string(Path.DirectorySeparatorChar, 2)) && 
                 pathRoot.Last() != Path.DirectorySeparatorChar))
            {
                return false;
            }

            try
            {
                // After the root, any run of two or more backslashes, such as "C:\a\\b", is
                // rejected. GetFullPath is then called only so that it throws on malformed input;
                // its result is discarded.
                string path = filePath.Substring(pathRoot.Length);
                if(Regex.IsMatch(path, @"\\{2,}"))
                {
                    return false;
                }

                Path.GetFullPath(filePath);
                return true;
            }
            catch(Exception ex)
            {
                Log.Debug(ex, "Error while checking is path valid {0}", filePath);
                return false;
            }
        }

        #endregion End ValCore

        //
        // Encode & Decode path
        //

        #region Encode Decode

        public static string EncodeDirectoryPath(string directoryPath)
        {
            // Lower-cases the path and appends one separator if it is missing. For example,
            // "C:\Data" becomes "c:\data\", and "C:\" becomes "c:\".
            string directoryPathEnc = directoryPath.ToLower();
            if (directoryPathEnc[directoryPathEnc.Length - 1] != Path.DirectorySeparatorChar)
            {
                return directoryPathEnc + Path.DirectorySeparatorChar;
            }

            return directoryPathEnc;
        }


        /// <summary>
        /// Extension-method form of EncodeDirectoryPath.
        /// </summary>
        public static string GetEncodedDirectoryPath(this string directoryPath)
        {
            return PathUtil.EncodeDirectoryPath(directoryPath);
        }

        public static string DecodeDirectoryPath(string directoryPathEnc)
        {
            // Drops the trailing separator unless it follows a volume separator. So "c:\data\"
            // becomes "c:\data", but "c:\" stays a valid root. The lower-casing from encoding is
            // not undone.
            if (directoryPathEnc[directoryPathEnc.Length - 1] == Path.DirectorySeparatorChar &&
                directoryPathEnc[directoryPathEnc.Length - 2] != Path.VolumeSeparatorChar)
            {
                return directoryPathEnc.Remove(directoryPathEnc.Length - 1); 
            }

            return directoryPathEnc;
        }


        public static string GetDecodedDirectoryPath(this string directoryPathEnc)
        {
            return PathUtil.DecodeDirectoryPath(directoryPathEnc);
        }

        public static string EncodeFilePath(string filePath)
        {
            // Files are encoded by lower-casing only; separators are left untouched.
            return filePath.ToLower();
        }

        /// <summary>
        /// Doubles every separator, so "a\b" becomes "a\\b".
        /// </summary>
        public static string EscapeDirectorySeparator(this string path)
        {
            StringBuilder strb = new StringBuilder();
            foreach (var c in path)
            {
                if (c == Path.DirectorySeparatorChar)
                {
                    strb.Append(new string(Path.DirectorySeparatorChar, 2));
                }
                else
                {
                    strb.Append(c);
                }
            }

            return strb.ToString();
        }

        public static bool IsFilePathEnc(string filePath)
        {
            // Tests only that no character is upper-case, so any lower-case string counts as
            // encoded.
            return !filePath.Any(c => char.IsUpper(c));
        }

        public static string GetEncodedFilePath(this string filePath)
        {
            return PathUtil.EncodeFilePath(filePath);
        }

        public static bool IsDirectoryPathEnc(string directoryPath)
        {
            // An encoded directory must have no upper-case characters and must end with a
            // separator.
            if (!directoryPath.Any(c => char.IsUpper(c)))
            {
                return directoryPath[directoryPath.Length - 1].Equals(Path.DirectorySeparatorChar);
            }

            return false;
        }

        public static bool IsSubdirectoryEnc(string directoryPathEnc1, string directoryPathEnc2)
        {
            // Ordinal prefix test on two encoded directory paths. Equal paths give false because
            // the lengths must differ. The trailing separators keep "c:\data\" from matching
            // "c:\database\".
            return directoryPathEnc2.Length > directoryPathEnc1.Length && 
                directoryPathEnc2.StartsWith(directoryPathEnc1);
        }

        public static bool IsSubdirectoryOf(this string directoryFullPath, string parentDirectoryFullPath)
        {
            // Paths that DirectoryUtils.EqualPaths reports as equal are excluded first, so a
            // directory is never a subdirectory of itself.
            return !DirectoryUtils.EqualPaths(directoryFullPath, parentDirectoryFullPath, false) &&
                new DirectoryInfo(directoryFullPath).IsSubdirectoryOf(parentDirectoryFullPath);
        }

        public static bool IsDirectSubdirectoryOf(this string directoryFullPath, string parentDirectoryFullPath)
        {
            // Same equality guard as IsSubdirectoryOf, followed by the direct-child test on
            // DirectoryInfo.
            return !DirectoryUtils.EqualPaths(directoryFullPath, parentDirectoryFullPath, false) &&
                new DirectoryInfo(directoryFullPath).IsDirectSubdirectoryOf(parentDirectoryFullPath);
        }

        public static string GetDirectChildPathOf(this string directoryFullPath, string parentFullPath)
        {
            // Returns the parent path plus the first segment of directoryFullPath that follows it.
            // It copies characters by position and does not check that directoryFullPath actually
            // starts with parentFullPath. Example: parent "C:\a" and path "C:\a\b\c" give
            // startIndex 5 and the result "C:\a\b". The parent's own casing is kept.
            StringBuilder strb = new StringBuilder(parentFullPath);

            int startIndex = parentFullPath.Length + 1;
            if (parentFullPath[parentFullPath.Length - 1] != Path.DirectorySeparatorChar)
            {
                strb.Append(Path.DirectorySeparatorChar);
            }
            else
            {
                // The parent already ends with a separator, so the child starts one position
                // earlier. With parent "C:\a\" (length 5), copying starts at index 5.
                startIndex--;
            }

            for (int i = startIndex; i < directoryFullPath.Length; i++)
            {
                var pathChar = directoryFullPath[i];
                if (pathChar == Path.DirectorySeparatorChar)
                {
                    break;
                }
                else
                {
                    strb.Append(pathChar);
                }
            }

            return strb.ToString();
        }

        public static bool ContainsPath(this string path, string fullPath)
        {
            // The receiver is the parent. For example, "C:\a".ContainsPath("C:\a\b") is true.
            return fullPath.IsSubdirectoryOf(path);
        }



        // Extension & names
        public static bool IsDirectoryPath(this string path)
        {
            return DirectoryUtils.IsDirectory(path);
        }

        public static bool IsFilePath(this string path)
        {
            // Simply the negation of IsDirectoryPath, so any path that DirectoryUtils does not
            // judge to be a directory counts as a file.
            return !DirectoryUtils.IsDirectory(path);
        }

        public static bool HasExtension(this string path, string ext)
        {
            // FileInfo.Extension includes the dot and is compared case-insensitively. So "x.TXT"
            // matches ".txt" but not "txt".
            return new FileInfo(path).Extension.Equals(ext, StringComparison.OrdinalIgnoreCase);
        }

        public static string GetExtension(this string path)
        {
            return Path.GetExtension(path);
        }

        public static string[] GetNamesInPath(this string path)
        {
            // Splits on both separator characters and drops empty entries. For example, "C:\a//b\"
            // yields "C:", "a", "b".
            return path.Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string Combine(string path1, string path2)
        {
            // Avoids a doubled separator or a lost first part at the join. "a\" with "\b" gives
            // "a\b". "a" with "\b" is concatenated because Path.Combine would return just the
            // rooted "\b".
            bool path1EndsWithSlash = path1.Last() == Path.DirectorySeparatorChar;
            bool path2StartsWithSlash = path2.First() == Path.DirectorySeparatorChar;
            if (path1EndsWithSlash)
            {
                if (!path2StartsWithSlash)
                {
                    return path1 + path2;
                }
                return path1 + path2.Substring(1);
            }

            if (path2StartsWithSlash)
            {
                return path1 + path2;
            }
            return Path.Combine(path1, path2);
        }
        #endregion
        //
        // Network path
        //
        public static bool IsNetworkPath(string path)
        {
            try 
            {
                // A UNC path such as "\\srv\share" parses with Host "srv" and counts as a network
                // path. A drive path has no host, so it falls through to the drive-type check,
                // which also catches mapped network drives. Relative paths make Uri throw and end
                // as false.
                Uri pathUri = new Uri(path);
                if (!string.IsNullOrEmpty(pathUri.Host) && pathUri.Host != "localhost")
                {
                    return true;
                }

                DirectoryInfo dirInfo = new DirectoryInfo(path);
                DriveInfo driveInfo = new DriveInfo(dirInfo.Root.FullName);
                return driveInfo.DriveType == DriveType.Network;
            }
            catch(Exception ex)
            {
                Log.Debug(ex, "Exception while checking for network path {0}", path);
            }

            return false;
        }

        public static bool CanConvertToNetworkPath(string path)
        {
            if(IsNetworkPath(path))
            {
                return true;
            }

            // Runs the same share search as TryConvertToNeworkPath but without building the path.
            // It queries WMI on each call.
            var sharedFolders = GetSharedFolders();
            foreach(var sharedFolder in sharedFolders)
            {
                if(sharedFolder.IsEqualOrIsParentFolderOf(path))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool TryConvertToNeworkPath(string path, out string networkPath)
        {
            if (IsNetworkPath(path))
            {
                networkPath = path;
                return true;
            }

            var sharedFolders = GetSharedFolders();
            foreach (var sharedFolder in sharedFolders)
            {
                if (sharedFolder.IsEqualOrIsParentFolderOf(path))
                {
                    string subPath = sharedFolder.GetSubPath(path);
                    // The first matching share, in WMI enumeration order, wins. Example: share
                    // "docs" at "C:\Shared" on machine PC1 turns "C:\Shared\a\b" into
                    // "\\PC1\docs\a\b".
                    networkPath = Path.Combine(@"\\" + Environment.MachineName, sharedFolder.ShareName, subPath);
                    return true;
                }
            }

            networkPath = null;
            return false;
        }

        /// <summary>
        /// Holds one file share's name and local path, and matches candidate paths against it in
        /// encoded form.
        /// </summary>
        private class SharedFolderInfo
        {
            public readonly string ShareName;
            public readonly string FullPath;

            string FullPathEnc
            {
                get { return PathUtil.EncodeDirectoryPath(FullPath); }
            }

            public SharedFolderInfo(string shareName, string fullPath)
            {
                ShareName = shareName;
                FullPath = fullPath;
            }

            public bool IsEqualOrIsParentFolderOf(string path)
            {
                // Both sides are encoded, so a path equal to the share, such as "C:\Shared",
                // matches as well as any path under it.
                string pathEnc = PathUtil.EncodeDirectoryPath(path);
                return pathEnc.StartsWith(FullPathEnc, StringComparison.OrdinalIgnoreCase);
            }

            public string GetSubPath(string path)
            {
                // Cuts the path by the raw length of FullPath, then trims separators from both
                // ends. For example, "C:\Shared\a\b" under "C:\Shared" gives "a\b", and the share
                // path itself gives "".
                int sharedFolderPathLength = FullPath.Length;
                return path.Substring(sharedFolderPathLength).Trim(Path.DirectorySeparatorChar);
            }
        }

        static IEnumerable<SharedFolderInfo> GetSharedFolders()
        {
            List<SharedFolderInfo> sharedFolders = new List<SharedFolderInfo>();

            // Runs a synchronous WMI query on Win32_Share that excludes the ADMIN$ and IPC$
            // shares. The results are copied into a list before returning.
            var searcher = new ManagementObjectSearcher("select * from win32_share WHERE Name != 'ADMIN$' AND Name != 'IPC$'");
            foreach (ManagementBaseObject queryObj in searcher.Get())
            {
                var type = queryObj["Type"].ToString();
                if (type == "0") // File system
                {
                    string shareName = queryObj["Name"].ToString();
                    string fullPath = queryObj["Path"].ToString();

                    var shareFolder = new SharedFolderInfo(shareName, fullPath);
                    sharedFolders.Add(shareFolder);
                }
            }

            return sharedFolders;
        }

        #region Private

        /// <summary>
        /// Combines the system's invalid path characters with the extra characters listed here.
        /// Backslash is not included. Static initializers run in textual order, so this array is
        /// filled before InvalidPathChars copies it.
        /// </summary>
        static readonly char[] msInvalidPathChars = Path.GetInvalidPathChars().Concat(new char[] { '/', ':', '*', '?', '<', '>', '|', '\"' }).ToArray();
        public static readonly int MaxDirectoryFullPathLength = 248;
        public static readonly HashSet<char> InvalidPathChars = new HashSet<char>(msInvalidPathChars);

        #endregion
    }
}
