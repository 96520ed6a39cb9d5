/*
 * Wraps one workspace as a list entry owned by a WorkspacesManagementViewModel, and hands
 * current-workspace checks, missing-state text and activation to that container. The current and
 * missing flags are read from the container on every get, not stored here.
 */
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
namespace Connecter.ViewModels
{
class HostedWorkspaceViewModel : BaseViewModel
{
	private readonly WorkspacesManagementViewModel mContainingVM;
	public IWorkspace Workspace { get; private set; }
	private string mWorkspacePath;
	public string WorkspacePath { get { return mWorkspacePath; } }

	public bool IsCurrentWorkspace { get { return (mContainingVM.IsCurrentWorkspace(Workspace)); } }
	public string MissingWorkspaceInfoText { get { return (mContainingVM.MissingWorkspaceInfoText); } }
	/// <summary>
	/// True only when this entry is the current workspace and the container reports its current
	/// state as Missing, so a non-current entry never shows as missing.
	/// </summary>
	public bool IsHostedWorkspaceIsMissing { get { return (IsCurrentWorkspace && (mContainingVM.CurrentWorkspaceState == WorkspaceState.Missing)); } }

	private DelegateCommand mActivateWorkspaceCommand;		
	public ICommand ActivateWorkspace { get { return mActivateWorkspaceCommand; } }
	private void ActivateWorkspaceAction() { mContainingVM.ActivateWorkspace(Workspace); }
	private bool CanActivateWorkspace() { return (true); }

	public HostedWorkspaceViewModel(IWorkspace workspace, WorkspacesManagementViewModel containingVM)
	{
		Workspace = workspace; 
		// The path shown is the workspace's DisplayName, taken once when the entry is built.
		mWorkspacePath = workspace.DisplayName;
		mContainingVM = containingVM;
		mActivateWorkspaceCommand = new DelegateCommand(ActivateWorkspaceAction, CanActivateWorkspace);
	}
}
}
