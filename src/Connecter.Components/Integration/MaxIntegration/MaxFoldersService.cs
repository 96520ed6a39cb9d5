/*
 * Builds the path of the two nested folders named by the constants under local application data,
 * and recomputes it on each read of the property.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    internal static class MaxFoldersService
    {
        private const string MaxDirectoryName = "3dsMax";
        private const string AutodeskDirectoryName = "Autodesk";

        public static Connecter.IO.DirectoryPath MaxVersionsRootDirectoryPathInAppData
        {
            get { return DirectoryPath.LocalApplicationData().GetChildDirectoryPath(AutodeskDirectoryName).GetChildDirectoryPath(MaxDirectoryName); }
        }
    }
}
