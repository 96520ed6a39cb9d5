/*
 * Carries the directory path into EnsureAssetDirectoryIsContainedAction, which reads it once in
 * its constructor.
 */
using Connecter.IO;

namespace Connecter.Model.Integration
{
    internal class EnsureAssetDirectoryIsContainedActionParams
    {
        public DirectoryPath DirectoryPath { get; private set; }

        public EnsureAssetDirectoryIsContainedActionParams(DirectoryPath directoryPath)
        {
            DirectoryPath = directoryPath;
        }
    }
}
