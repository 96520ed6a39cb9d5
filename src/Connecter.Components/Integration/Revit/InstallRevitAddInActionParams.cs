/*
 * Carries the inputs of an add-in install: the package bytes, the target add-ins directory and the
 * install options, all fixed at construction.
 */
using Connecter.IO;

namespace Connecter.Components.Integration.Revit
{
    internal class InstallRevitAddInActionParams
    {
        public byte[] PackageBytes { get; private set; }

        public DirectoryPath RevitAddInsDirectoryPath { get; private set; }

        public RevitAddInInstallOptions Options { get; private set; }

        public InstallRevitAddInActionParams(byte[] packageBytes, DirectoryPath revitAddInsDirectoryPath, RevitAddInInstallOptions options)
        {
            PackageBytes = packageBytes;
            RevitAddInsDirectoryPath = revitAddInsDirectoryPath;
            Options = options;
        }
    }

    internal static class RevitAddInInstallOptionsExtensions
    {
        /// <summary>
        /// True only when options is exactly ReplaceExistingInstallation; any other value yields
        /// false.
        /// </summary>
        public static bool ReplaceExistingInstallation(this RevitAddInInstallOptions options)
        {
            return options == RevitAddInInstallOptions.ReplaceExistingInstallation;
        }
    }
}
