/*
 * Web products workspace: its type, root and media directories, database file path and its own
 * settings provider.
 */
using Connecter.IO;

namespace Connecter
{
	public interface IWebProductsWorkspace
	{
		WorkspaceType WorkspaceType { get; }

		DirectoryPath WorkspacePath { get; }
        
		DirectoryPath MediaDirectoryPath { get; }

		FilePath WebProductsDatabasePath { get; }

		IWorkspaceSettingsProvider SettingsProvider { get; }
	}
}
