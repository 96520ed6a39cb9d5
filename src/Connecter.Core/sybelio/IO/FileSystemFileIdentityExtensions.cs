using System;
using System.IO;
using Connecter.IO;

namespace sybelio.IO
{
    /// <summary>
    /// Reading a file's identity (size, last write time) where the file may be gone or locked
    /// (written from the external property supplier that revalidates its cache with it).
    /// </summary>
    public static class FileSystemFileIdentityExtensions
    {
        /// <summary>
        /// False, with no identity, when the file cannot be read (missing, not accessible).
        /// </summary>
        public static bool TryGetFileIdentity(this IFileSystem fileSystem, FilePath filePath, out FileIdentity fileIdentity)
        {
            try
            {
                fileIdentity = fileSystem.GetFileIdentity(filePath.FullPath);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                fileIdentity = null;
                return false;
            }
        }
    }
}
