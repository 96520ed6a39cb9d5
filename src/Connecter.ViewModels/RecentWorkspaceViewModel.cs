/*
 * Wraps one recently used workspace as a list entry that can activate it, remove itself from the
 * recent list, or open user management when it is a shared workspace. All three actions go to the
 * containing WorkspacesManagementViewModel, and the shown type label is built once from the
 * workspace's type.
 */
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
namespace Connecter.ViewModels
{
class RecentWorkspaceViewModel : BaseViewModel
{
	private readonly WorkspacesManagementViewModel mContainingVM;
	public IWorkspace Workspace { get; private set; }
	private string mWorkspacePath;
	public string WorkspacePath { get { return mWorkspacePath; } }
	private string mWorkspaceType;
	public string WorkspaceType 
	{
		get { return mWorkspaceType; }
		set 
		{
			// Skips the change notification when the value is the same, so bound views refresh
			// only on a real change.
			if (string.Equals(mWorkspaceType, value))
				return;
			mWorkspaceType = value; OnPropertyChanged("WorkspaceType");
		}
	}
	private DelegateCommand mRemoveRecentWorkspaceCommand;		
	public ICommand RemoveRecentWorkspaceCommand { get { return mRemoveRecentWorkspaceCommand; } }
	/// <summary>
	/// Passes this entry, not its workspace, so the container gets the exact list item to remove.
	/// </summary>
	private void RemoveRecentWorkspaceAction() { mContainingVM.RemoveRecentWorkspace(this); }
	private bool CanRemoveRecentWorkspace() { return (true); }

	private DelegateCommand mActivateWorkspaceCommand;		
	public ICommand ActivateWorkspace { get { return mActivateWorkspaceCommand; } }
	private void ActivateWorkspaceAction() { mContainingVM.ActivateWorkspace(Workspace); }
	private bool CanActivateWorkspace() { return (true); }

	/// <summary>
	/// A shared (serverless teamwork) workspace has connections (users) to manage.
	/// </summary>
	public bool IsSharedWorkspace { get { return Workspace is Connecter.Teamwork.IServerlessTeamworkWorkspace; } }
	public ICommand ManageUsersCommand { get; private set; }

	public RecentWorkspaceViewModel(IWorkspace workspace, WorkspacesManagementViewModel containingVM)
	{
		Workspace = workspace; 
		mWorkspacePath = workspace.DisplayName;
		// Puts the readable type name in brackets with spaces, so a type name T is shown as "( T
		// )".
		mWorkspaceType = string.Format("( {0} )", WorkspaceTypeNameProvider.GetTypeName(workspace.WorkspaceType));
		mContainingVM = containingVM;
		mRemoveRecentWorkspaceCommand = new DelegateCommand(RemoveRecentWorkspaceAction, CanRemoveRecentWorkspace);
		mActivateWorkspaceCommand = new DelegateCommand(ActivateWorkspaceAction, CanActivateWorkspace);
		// The command can run only for serverless teamwork workspaces. Workspace is set only here,
		// so the command is enabled or disabled for the entry's whole life.
		ManageUsersCommand = new DelegateCommand(() => mContainingVM.ManageWorkspaceUsers(Workspace), () => IsSharedWorkspace);
	}
}
}
