/*
 * Decides whether a path already points to a network location and, if not, tries to rewrite a
 * local path as a UNC path through one of this machine's disk shares. Each conversion checks
 * IsNetworkPath first. Only if that fails is the share list read through WMI and searched for a
 * share whose folder contains the path. A match yields \\MachineName\ShareName\remainder, and the
 * typed overloads wrap that string in FilePath or DirectoryPath.
 */
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Management;

namespace Connecter.IO
{
    public static class FileSystemNetworkPathService
    {
        /// <summary>
        /// A UNC path such as \\server\share parses with a host and returns true at once. A drive
        /// path such as C:\data has an empty host and goes to the drive check, where a mapped drive
        /// reports DriveType.Network. Any exception, such as a relative path that Uri rejects, is
        /// logged and gives false.
        /// </summary>
        public static bool IsNetworkPath(string path)
        {
            try
            {
                var uri = new Uri(path);

                if (!string.IsNullOrEmpty(uri.Host) && uri.Host != "localhost")
                    return true;

                var dirInfo = new DirectoryInfo(path);
                var driveInfo = new DriveInfo(dirInfo.Root.FullName);

                return driveInfo.DriveType == DriveType.Network;
            }
            catch (Exception e)
            {
                Log.Debug(e, "Exception while checking for network path {0}", path);
            }

            return false;
        }

        public static bool CanConvertToNetworkPath(string path)
        {
            if (IsNetworkPath(path))
                return true;

            var sharedFolders = GetSharedFolders();

            foreach (var sharedFolder in sharedFolders)
            {
                if (sharedFolder.IsEqualOrIsParentFolderOf(path))
                    return true;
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

            // The first matching share wins, in WMI enumeration order.
            foreach (var sharedFolder in sharedFolders)
            {
                if (sharedFolder.IsEqualOrIsParentFolderOf(path))
                {
                    // With share Data at D:\Projects and path D:\Projects\a\b.max on machine HOST,
                    // subPath is a\b.max and the result is \\HOST\Data\a\b.max.
                    var subPath = sharedFolder.GetSubPath(path);
                    networkPath = Path.Combine(@"\\" + Environment.MachineName, sharedFolder.ShareName, subPath);
                    return true;
                }
            }

            networkPath = null;
            return false;
        }

        /// <summary>
        /// The out parameter's type selects the overload, and result is null on failure.
        /// </summary>
        public static bool TryConvertToNeworkPath(string path, out FilePath result)
        {
            string str = null;

            if (TryConvertToNeworkPath(path, out str))
            {
                result = StringUtil.ToFilePath(str);
                return true;
            }

            result = null;
            return false;
        }

        public static bool TryConvertToNeworkPath(string path, out DirectoryPath result)
        {
            string str = null;

            if (TryConvertToNeworkPath(path, out str))
            {
                result = StringUtil.ToDirectoryPath(str);
                return true;
            }

            result = null;
            return false;
        }

        public static bool TryConvertToNeworkPath(FilePath path, out FilePath result)
        {
            return TryConvertToNeworkPath(path.FullPath, out result);
        }

        public static bool TryConvertToNeworkPath(DirectoryPath path, out DirectoryPath result)
        {
            return TryConvertToNeworkPath(path.FullPath, out result);
        }


        /// <summary>
        /// Runs a new WMI query of Win32_Share on each call, skipping ADMIN$ and IPC$ and keeping
        /// only entries whose Type reads "0".
        /// </summary>
        private static IEnumerable<SharedFolderInfo> GetSharedFolders()
        {

            List<SharedFolderInfo> result = new List<SharedFolderInfo>();

            ManagementObjectSearcher shares = new ManagementObjectSearcher("select * from win32_share WHERE Name != 'ADMIN$' AND Name != 'IPC$'");
            foreach (ManagementObject share in shares.Get())
            {
                string type = share["Type"].ToString();
                if (type == "0") // File share
                {
                    string name = share["Name"].ToString();
                    string path = share["Path"].ToString();

                    SharedFolderInfo sharedFolder = new SharedFolderInfo(name, path);
                    result.Add(sharedFolder);
                }
            }
            return result;
        }

        private class SharedFolderInfo
        {
            public readonly string ShareName;
            public readonly string FullPath;

            private string FullPathEnc
            {
                get
                {
                    return FileSystemPathEncoder.EncodeDirectoryPath(FullPath);
                }
            }

            public SharedFolderInfo(string shareName, string fullPath)
            {
                ShareName = shareName;
                FullPath = fullPath;
            }

            public bool IsEqualOrIsParentFolderOf(string path)
            {
                string pathEnc = FileSystemPathEncoder.EncodeDirectoryPath(path);
                // Both sides are lower-cased and end in a separator, so share D:\Projects matches
                // D:\Projects\a but not D:\Projects2, whose form d:\projects2\ does not start with
                // d:\projects\.
                return pathEnc.StartsWith(FullPathEnc, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Cuts the share folder's length off the original path and trims separators.
            /// D:\Projects\a gives a, and the share folder itself gives an empty string. Callers
            /// run it only after IsEqualOrIsParentFolderOf matched.
            /// </summary>
            public string GetSubPath(string path)
            {
                int len = FullPath.Length;
                return path.Substring(len).Trim(Path.DirectorySeparatorChar); ;
            }
        }        
    }
}
