/*
 * A serverless workspace user with a user name, an application GUID and user rights, raising
 * property changing and changed notifications.
 */
using System;
using System.ComponentModel;
using Connecter.Model.BusinessObjects;


namespace Connecter.Teamwork
{
    public interface IServerlessTeamworkWorkspaceUser : ITeamworkWorkspaceUser, INotifyPropertyChanged, INotifyPropertyChanging
    {        
        string UserName { get; }
        Guid ApplicationGUID { get; }
        TeamworkWorkspaceUserRights UserRights { get; }
    }
}
