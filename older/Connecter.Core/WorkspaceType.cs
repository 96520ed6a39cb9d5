/*
 * Workspace kinds; Unknown is zero, so an unset value reads as Unknown.
 */
namespace Connecter
{
    public enum WorkspaceType
    {
        Unknown,

        Personal,

        Teamwork,

        HostedTeamwork
    }
}
