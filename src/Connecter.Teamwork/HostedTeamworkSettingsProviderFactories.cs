/*
 * Two shared MEF exports that each create a settings provider for a hosted teamwork workspace. One
 * provider is scoped to a section ID, the other to a workspace user. Each call returns a new
 * provider instance, even though each factory is exported as a single shared part.
 */
using System.ComponentModel.Composition;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Shared creation policy means importers get one factory instance, but the providers it makes
    /// are not cached or reused.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHostedTeamworkSharedSettingsProviderFactory))]
    class HostedTeamworkSharedSettingsProviderFactory : IHostedTeamworkSharedSettingsProviderFactory
    {
        public ISettingsProvider CreateSettingsProvider(IHostedTeamworkWorkspace workspace, string sectionID)
        {
            return new HostedTeamworkComponentSharedSettingsProvider(workspace, sectionID);
        }
    }

    [Export(typeof(IHostedTeamworkUserSettingsProviderFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class HostedTeamworkUserSettingsProviderFactory : IHostedTeamworkUserSettingsProviderFactory
    {
        /// <summary>
        /// Each call makes a fresh provider for this workspace and user pair.
        /// </summary>
        public ISettingsProvider CreateSettingsProvider(IHostedTeamworkWorkspace workspace, IHostedTeamworkWorkspaceUser user)
        {
            return new HostedTeamworkUserSettingsProvider(workspace, user);
        }
    }
}
