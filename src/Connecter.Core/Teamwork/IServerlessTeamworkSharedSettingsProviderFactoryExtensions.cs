/*
 * Lets callers pass a workspace instead of a path by forwarding workspace.WorkspacePath and the
 * section ID to the factory.
 */
using Connecter.IO;

namespace Connecter.Teamwork
{
    public static class IServerlessTeamworkSharedSettingsProviderFactoryExtensions
    {
        public static ISettingsProvider CreateSettingsProvider(this IServerlessTeamworkSharedSettingsProviderFactory factory, IServerlessTeamworkWorkspace workspace, string sectionID)
        {
            return factory.CreateSettingsProvider(workspace.WorkspacePath, sectionID);
        }
    }
}
