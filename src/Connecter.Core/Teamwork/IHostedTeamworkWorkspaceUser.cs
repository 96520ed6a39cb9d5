/*
 * A hosted workspace user with a numeric ID, a System.Guid, a name and an email.
 */
using System;

using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork
{
    public interface IHostedTeamworkWorkspaceUser : ITeamworkWorkspaceUser
    {
        long ID { get; }
        Guid Guid { get; }

        string Name { get; }
        string Email { get; }
    }
}
