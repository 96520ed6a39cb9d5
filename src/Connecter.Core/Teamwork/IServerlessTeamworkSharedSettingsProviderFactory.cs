/*
 * Creates a settings provider for one section of a serverless workspace, located by its directory
 * path.
 */
using Connecter.IO;

namespace Connecter.Teamwork
{
    public interface IServerlessTeamworkSharedSettingsProviderFactory
    {
        ISettingsProvider CreateSettingsProvider(DirectoryPath workspaceDirectoryPath, string sectionID);
    }
}
