/*
 * Creates a settings provider for one pair of workspace and user.
 */
using Connecter.Teamwork;

namespace Connecter
{
    public interface IHostedTeamworkUserSettingsProviderFactory
    {
        ISettingsProvider CreateSettingsProvider(IHostedTeamworkWorkspace workspace, IHostedTeamworkWorkspaceUser user);
    }
}
