using System;

namespace Connecter
{
    /// <summary>
    /// Order in which workspace types are tried on activation; lower values come first.
    /// </summary>
    public static class WorkspaceActivationOrderingPriorities
    {
        public const Double HostedTeamworkWorkspace = 10;
        public const Double ServerlessTeamworkWorkspace = 20;
        public const Double PersonalWorkspace = 30;
    }
}
