using Connecter.IO;
using System;

namespace Connecter
{
	/// <summary>
	/// A workspace with type, location, display name, two cache database paths and a settings
	/// provider; IEquatable lets two workspaces be compared.
	/// </summary>
	public interface IWorkspace : IEquatable<IWorkspace>
    {
        WorkspaceType WorkspaceType { get; }

        string Location { get; }

        string DisplayName { get; }

		FilePath CacheDatabasePath { get; }

        FilePath CacheThumbnailsDatabasePath { get; }

        IWorkspaceSettingsProvider SettingsProvider { get; }
	}
}
