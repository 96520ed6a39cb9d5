using Connecter.IO;

namespace Connecter.Integration
{
    /// <summary>
    /// Files and directories shared with integration plugins.
    /// </summary>
    public interface IIntegrationSettings
    {
        FilePath TagsFilePath { get; }

        FilePath RootFoldersFilePath { get; }
        
        FilePath SettingsDocumentFilePath { get; }

        DirectoryPath ComponentDirectory { get; }

        DirectoryPath IntegrationDirectory { get; }

        DirectoryPath IntegrationBufferDirectory { get; }

        DirectoryPath ClientSessionsDirectoryPath { get; }
        
        DirectoryPath PreviewStudiosLibraryDirectoryPath { get; }
    }
}
