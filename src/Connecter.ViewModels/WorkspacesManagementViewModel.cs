using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using Connecter.Composition;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Teamwork;
namespace Connecter.ViewModels
{
    using Connecter.ViewModels.Workspaces;

    /// <summary>
    /// The workspaces screen (ShowWorkspaceManagementView, ShowCreateBrowseWorkspacesView): the
    /// known personal and shared workspaces, the hosted workspaces of the signed-in user, and the
    /// commands that create a personal or a shared workspace, open one from a folder, set the cloud
    /// folder and sign in to hosted teamwork; a shared workspace's entry opens its users window. Each entry (RecentWorkspaceViewModel, HostedWorkspaceViewModel)
    /// hands activation and removal back to this view model. The window closes once a workspace
    /// has been activated.
    /// </summary>
    [ExportViewModel("WorkspacesManagementViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WorkspacesManagementViewModel : CloseRequestViewModelBase
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IDispatcherService mDispatcher;
        private readonly ISettingsManager mSettingsManager;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IWindowLifetimeService mWindowLifetimeService;
        // Made when the cloud folder is set: it belongs to the active workspace, and the screen also
        // opens while no workspace is active.
        private readonly Lazy<IRepositoriesManager> mRepositoriesManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        private readonly ITeamworkManagementPresenterService mTeamworkManagementPresenter;
        private readonly IHostedTeamworkLogInPresenterService mHostedTeamworkLogInPresenter;
        private readonly IWorkspacesApplicationService mWorkspacesApplicationService;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;
        private readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;

        private IHostedTeamworkWorkspaceUser mHostedUser;
        private IWorkspace mCurrentWorkspace;
        private WorkspaceState mCurrentWorkspaceState;

        public ObservableCollection<RecentWorkspaceViewModel> RecentWorkspaces { get; private set; }

        public ObservableCollection<HostedWorkspaceViewModel> HostedWorkspaces { get; private set; }

        /// <summary>
        /// The active workspace, or, when none is active, the last used one that could not be
        /// opened.
        /// </summary>
        public IWorkspace CurrentWorkspace
        {
            get { return mCurrentWorkspace; }
            private set { mCurrentWorkspace = value; OnPropertyChanged("CurrentWorkspace"); }
        }

        public WorkspaceState CurrentWorkspaceState
        {
            get { return mCurrentWorkspaceState; }
            private set { mCurrentWorkspaceState = value; OnPropertyChanged("CurrentWorkspaceState"); }
        }

        public string MissingWorkspaceInfoText
        {
            get { return "The last used workspace could not be found. Open or create another workspace."; }
        }

        public ICommand CreatePersonalWorkspaceCommand { get; private set; }
        public ICommand CreateSharedWorkspaceCommand { get; private set; }
        public ICommand ActivateWorkspaceFromFolderCommand { get; private set; }
        public ICommand SetCloudRepositoryCommand { get; private set; }
        public ICommand LogInCommand { get; private set; }

        [ImportingConstructor]
        public WorkspacesManagementViewModel(IMessageDialog messageDialog,
                                             IMessageMediator messageMediator,
                                             IDispatcherService dispatcher,
                                             ISettingsManager settingsManager,
                                             IFolderBrowserDialog folderBrowserDialog,
                                             IWindowLifetimeService windowLifetimeService,
                                             Lazy<IRepositoriesManager> repositoriesManager,
                                             ILoadingDialogPresenterService loadingDialogPresenter,
                                             [Import(AllowDefault = true)] ITeamworkManagementPresenterService teamworkManagementPresenter,
                                             IHostedTeamworkLogInPresenterService hostedTeamworkLogInPresenter,
                                             IWorkspacesApplicationService workspacesApplicationService,
                                             IPersonalWorkspaceManager personalWorkspaceManager,
                                             IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager,
                                             IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager)
        {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mDispatcher = dispatcher;
            mSettingsManager = settingsManager;
            mFolderBrowserDialog = folderBrowserDialog;
            mWindowLifetimeService = windowLifetimeService;
            mRepositoriesManager = repositoriesManager;
            mLoadingDialogPresenter = loadingDialogPresenter;
            mTeamworkManagementPresenter = teamworkManagementPresenter;
            mHostedTeamworkLogInPresenter = hostedTeamworkLogInPresenter;
            mWorkspacesApplicationService = workspacesApplicationService;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;

            RecentWorkspaces = new ObservableCollection<RecentWorkspaceViewModel>();
            HostedWorkspaces = new ObservableCollection<HostedWorkspaceViewModel>();

            CreatePersonalWorkspaceCommand = new DelegateCommand(CreatePersonalWorkspaceAction);
            CreateSharedWorkspaceCommand = new DelegateCommand(CreateSharedWorkspaceAction);
            ActivateWorkspaceFromFolderCommand = new DelegateCommand(ActivateWorkspaceFromFolderAction);
            SetCloudRepositoryCommand = new DelegateCommand(SetCloudRepositoryAction);
            LogInCommand = new DelegateCommand(LogInAction);

            LoadTask = LoadAsync();
        }

        /// <summary>
        /// The first load of the lists, started by the constructor.
        /// </summary>
        internal Task LoadTask { get; private set; }

        public bool IsCurrentWorkspace(IWorkspace workspace)
        {
            return CurrentWorkspace != null && CurrentWorkspace.Equals(workspace);
        }

        /// <summary>
        /// Activates a listed workspace; a hosted one with the signed-in user.
        /// </summary>
        public async void ActivateWorkspace(IWorkspace workspace)
        {
            WorkspaceActionResult result;
            var hostedWorkspace = workspace as IHostedTeamworkWorkspace;
            if (hostedWorkspace != null)
            {
                result = (WorkspaceActionResult)await mWorkspacesApplicationService.ActivateHostedTeamworkWorkspaceAsync(hostedWorkspace, mHostedUser);
            }
            else
            {
                var action = new ActivateWorkspaceAction(mMessageMediator, mPersonalWorkspaceManager, mLoadingDialogPresenter, mServerlessTeamworkWorkspaceManager, new ActivateWorkspaceActionParams(workspace));
                result = await action.ExecuteAsync();
            }
            OnWorkspaceActionCompleted(result);
        }

        /// <summary>
        /// Opens the users (connections) window of a shared workspace.
        /// </summary>
        public void ManageWorkspaceUsers(IWorkspace workspace)
        {
            mTeamworkManagementPresenter.ShowWorkspaceUsersManagementDialog(workspace);
        }

        /// <summary>
        /// Disconnects the workspace of the entry and takes it off the list.
        /// </summary>
        public async void RemoveRecentWorkspace(RecentWorkspaceViewModel recentWorkspace)
        {
            try
            {
                if (recentWorkspace.Workspace.WorkspaceType == mServerlessTeamworkWorkspaceManager.WorkspaceType)
                    await mServerlessTeamworkWorkspaceManager.DisconnectFromWorkspaceAsync(recentWorkspace.Workspace);
                else
                    await mPersonalWorkspaceManager.DisconnectFromWorkspaceAsync(recentWorkspace.Workspace);

                mDispatcher.Invoke(() => RecentWorkspaces.Remove(recentWorkspace));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while removing workspace {0}", recentWorkspace.WorkspacePath);
                mMessageDialog.ShowError(ActionMessages.GetErrorMessageFromException(ex), "OK");
            }
        }

        private async void CreatePersonalWorkspaceAction()
        {
            var action = new CreatePersonalWorkspaceAction(mMessageDialog, mMessageMediator, mFolderBrowserDialog, mWindowLifetimeService, mPersonalWorkspaceManager, mServerlessTeamworkWorkspaceManager);
            OnWorkspaceActionCompleted(await action.ExecuteAsync());
        }

        private async void CreateSharedWorkspaceAction()
        {
            var action = new CreateServerlessTeamworkWorkspaceAction(mMessageDialog, mMessageMediator, mFolderBrowserDialog, mTeamworkManagementPresenter, mPersonalWorkspaceManager, mServerlessTeamworkWorkspaceManager);
            OnWorkspaceActionCompleted(await action.ExecuteAsync());
        }

        private async void ActivateWorkspaceFromFolderAction()
        {
            var action = new ActivateWorkspaceFromFolderAction(mMessageDialog, mMessageMediator, mFolderBrowserDialog, mPersonalWorkspaceManager, mLoadingDialogPresenter, mTeamworkManagementPresenter, mServerlessTeamworkWorkspaceManager);
            OnWorkspaceActionCompleted(await action.ExecuteAsync());
        }

        private async void SetCloudRepositoryAction()
        {
            try
            {
                var action = new SetCloudRepositoryAction(mMessageDialog, mFolderBrowserDialog, mRepositoriesManager.Value, mLoadingDialogPresenter);
                await action.ExecuteAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while setting the cloud folder");
                mMessageDialog.ShowError(ex, "Could not update cloud folder.");
            }
        }

        private async void LogInAction()
        {
            try
            {
                var action = new LogInUserAction(mMessageDialog, mLoadingDialogPresenter, mHostedTeamworkWorkspaceManager, mHostedTeamworkLogInPresenter);
                var result = await action.ExecuteAsync();
                if (result.IsSuccessful)
                    await LoadHostedWorkspacesAsync(result.User);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while logging in to hosted teamwork");
                mMessageDialog.ShowError(ActionMessages.GetErrorMessageFromException(ex), "OK");
            }
        }

        /// <summary>
        /// A workspace that became active ends the screen's job.
        /// </summary>
        private void OnWorkspaceActionCompleted(WorkspaceActionResult result)
        {
            if (result == WorkspaceActionResult.Successful)
                mDispatcher.Invoke(CloseWindow);
        }

        private async Task LoadAsync()
        {
            try
            {
                LoadCurrentWorkspace();

                var workspaces = new List<IWorkspace>();
                workspaces.AddRange(await mPersonalWorkspaceManager.GetAllWorkspacesAsync());
                workspaces.AddRange(await mServerlessTeamworkWorkspaceManager.GetAllWorkspacesAsync());
                mDispatcher.Invoke(() =>
                {
                    foreach (var workspace in workspaces)
                        RecentWorkspaces.Add(new RecentWorkspaceViewModel(workspace, this));
                });

                var user = await mHostedTeamworkWorkspaceManager.GetActiveUserAsync();
                if (user != null)
                    await LoadHostedWorkspacesAsync(user);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading workspaces");
            }
        }

        private void LoadCurrentWorkspace()
        {
            if (mSettingsManager.ActiveWorkspace != null)
            {
                CurrentWorkspace = mSettingsManager.ActiveWorkspace;
                CurrentWorkspaceState = WorkspaceState.Active;
                return;
            }

            // No workspace opened: the last used one, if any, is the one that failed to open.
            IWorkspace lastUsed;
            foreach (var workspaceManager in new IWorkspaceManager[] { mPersonalWorkspaceManager, mServerlessTeamworkWorkspaceManager, mHostedTeamworkWorkspaceManager })
            {
                if (workspaceManager.HasLastUsedWorkspace() && workspaceManager.TryGetStartupWorkspace(out lastUsed))
                {
                    CurrentWorkspace = lastUsed;
                    CurrentWorkspaceState = WorkspaceState.Missing;
                    return;
                }
            }
            CurrentWorkspaceState = WorkspaceState.Unknown;
        }

        private async Task LoadHostedWorkspacesAsync(IHostedTeamworkWorkspaceUser user)
        {
            mHostedUser = user;
            var workspaces = await mHostedTeamworkWorkspaceManager.GetWorkspacesForUserAsync(user, CancellationToken.None);
            mDispatcher.Invoke(() =>
            {
                HostedWorkspaces.Clear();
                foreach (var workspace in workspaces)
                    HostedWorkspaces.Add(new HostedWorkspaceViewModel(workspace, this));
            });
        }
    }
}
