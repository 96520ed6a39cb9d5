/*
 * Extension predicates that check whether a CustomPreviewStorageLocation value is FileSystem or
 * Workspace, so callers can test the location by name.
 */
using Connecter.IO;
using Connecter.Cryptography;

namespace Connecter.Model.BusinessObjects
{
    public static class CustomPreviewStorageLocationExtensions
    {
        public static bool IsFileSystem(this CustomPreviewStorageLocation location)
        {
            return location == CustomPreviewStorageLocation.FileSystem;
        }

        public static bool IsWorkspace(this CustomPreviewStorageLocation location)
        {
            return location == CustomPreviewStorageLocation.Workspace;
        }
    }
}
