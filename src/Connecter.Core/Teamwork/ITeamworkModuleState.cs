/*
 * Holds the active teamwork user and workspace and the hosted configuration, all three supplied
 * together through Initialize. It also holds the application GUID and a settable repository
 * attributes route, and raises property changing and changed notifications.
 */
using System.ComponentModel;

using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.DataAccess;

namespace Connecter.Teamwork
{
    public interface ITeamworkModuleState : INotifyPropertyChanging, INotifyPropertyChanged
    {
        string ApplicationGUID { get; }
        ITeamworkWorkspaceUser ActiveUser { get; }
        ITeamworkWorkspace ActiveWorkspace { get; }

        AttributesRoute RepositoryAttributesRoute { get; set; }
        HostedWorkspaceConfiguration HostedWorkspaceConfiguration { get; }

        void Initialize(ITeamworkWorkspaceUser user, ITeamworkWorkspace workspace, HostedWorkspaceConfiguration configuration);
    }
}
