using System;

namespace Connecter.Teamwork
{
    /// <summary>
    /// A user of a teamwork workspace (hosted or serverless).
    /// </summary>
    public interface ITeamworkWorkspaceUser : IEquatable<ITeamworkWorkspaceUser>
    {
    }
}
