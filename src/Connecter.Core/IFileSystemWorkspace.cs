/*
 * A workspace that lives on disk. It exposes its root directory, main database file, full-size
 * preview directory, workspace and backup management directories, and a shared settings provider.
 * It can be compared for equality with any IWorkspace.
 */
using Connecter.IO;
using System;

namespace Connecter
{
    public interface IFileSystemWorkspace : IWorkspace, IEquatable<IWorkspace>
    {
        DirectoryPath WorkspacePath { get; }
        FilePath MainDatabasePath { get; }
        DirectoryPath FullSizePreviewsDirectoryPath { get; }
        DirectoryPath WorkspaceManagementDirectoryPath { get; }
        DirectoryPath BackupManagementDirectoryPath { get; }
        ISettingsProvider SharedSettingsProvider { get; }
    }
}
