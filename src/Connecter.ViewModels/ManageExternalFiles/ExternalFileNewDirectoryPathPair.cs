/*
 * Pairs an external file view model with a new directory path for it, converting the given string
 * to a DirectoryPath once at construction.
 */
using Connecter.IO;

namespace Connecter.ViewModels.ManageExternalFiles
{
    class ExternalFileNewDirectoryPathPair
    {
        public DirectoryPath NewDirectoryPath { get; private set; }
        public ExternalFileViewModel ExternalFile { get; private set; }

        public ExternalFileNewDirectoryPathPair(ExternalFileViewModel file, string newDirectoryPath)
        {
            this.ExternalFile = file;
            this.NewDirectoryPath = DirectoryPath.Create(newDirectoryPath);
        }
    }
}
