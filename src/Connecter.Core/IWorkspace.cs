/*
 * Describes a workspace by its type, location and display name, the paths of its four cache
 * databases and its own settings provider. IEquatable lets workspaces be compared directly.
 */
using Connecter.IO;
using System;

namespace Connecter
{
    public interface IWorkspace : IEquatable<IWorkspace>
    {
        WorkspaceType WorkspaceType { get; }

        string Location { get; }

        string DisplayName { get; }

        FilePath CacheDatabasePath { get; }

        FilePath CacheThumbnailsDatabasePath { get; }

        FilePath CacheMaterialThumbnailsDatabasePath { get; }

        FilePath CacheRevitThumbnailsDatabasePath { get; }

        IWorkspaceSettingsProvider SettingsProvider { get; }
    }
}
