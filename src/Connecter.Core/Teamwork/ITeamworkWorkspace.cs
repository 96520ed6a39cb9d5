namespace Connecter.Teamwork
{
    /// <summary>
    /// A workspace shared by a team (hosted on a server or serverless in a shared folder).
    /// </summary>
    public interface ITeamworkWorkspace : IWorkspace
    {
    }
}
