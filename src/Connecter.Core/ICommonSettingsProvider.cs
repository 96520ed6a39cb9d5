/*
 * Settings provider backed by a file, initialized with a directory and file name and exposing the
 * file's full path.
 */
using Connecter.IO;

namespace Connecter
{
    public interface ICommonSettingsProvider : ISettingsProvider
    {
        FilePath SettingsFileFullPath { get; }
        void Initialize(DirectoryPath settinsFileDirectoryPath, string fileName);
    }
}
