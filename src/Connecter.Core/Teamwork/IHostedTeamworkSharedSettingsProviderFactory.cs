/*
 * Creates a settings provider for one section of a hosted teamwork workspace.
 */
namespace Connecter.Teamwork
{
    public interface IHostedTeamworkSharedSettingsProviderFactory
    {
        ISettingsProvider CreateSettingsProvider(IHostedTeamworkWorkspace workspace, string sectionID);
    }
}
