/*
 * Creates a new serverless workspace in a shared folder on a worker thread and makes this
 * application its owner. The path is turned into a network path and checked for length. The folder
 * is then created, or, if it already exists, checked for write access and for not already holding
 * a workspace. Shared resources and metadata are written: GUID, version, user limit and an
 * optional password. Any earlier connection record for that path is replaced by an owner
 * connection, a ReadWrite user is added, and a ServerlessTeamworkWorkspaceCreated event is
 * published with the workspace and user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using sybelio.IO;
using Connecter.IO;
using Connecter.Teamwork.Serverless.DataAccess;

namespace Connecter.Teamwork.Serverless {
	internal class CreateNewServerlessTeamworkWorkspaceAction {
		private const bool ShouldPerformValidations = true;
		/// <summary>
		/// Same limit as when connecting: the directory maximum less 100 characters, checked with
		/// &gt;.
		/// </summary>
		private int WorkspaceFullPathMaxLength { get { return PathUtil.MaxDirectoryFullPathLength - /* have to have some safe margin */ 100; } }

		public CreateNewServerlessTeamworkWorkspaceAction(IFileSystem fileSystem,
														  IWorkspaceFactory workspaceFactory,
														  IWorkspaceMetadataProvider workspaceMetadataProvider,
														  IWorkspaceConnectionsDataProvider connectionsDataProvider,
														  TeamworkWorkspaceResourceInitializer workspaceResourceInitializer,
														  TeamworkWorkspaceUsersDataProvider workspaceUsersDataProvider,
														  CreateNewServerlessTeamworkWorkspaceActionParams prms) {
			mFileSystem = fileSystem;
			mWorkspaceFactory = workspaceFactory;
			mWorkspaceResourceInitializer = workspaceResourceInitializer;
			mWorkspaceMetadataProvider = workspaceMetadataProvider;
			mWorkspaceUsersDataProvider = workspaceUsersDataProvider;
			mConnectionsDataProvider = connectionsDataProvider;

			mWorkspacePath = prms.WorkspacePath;
			mWorkspacePassword = prms.WorkspacePassword;
			mUserName = prms.UserName;
			mApplicationGUID = prms.ApplicationGUID;
			mWorkspaceVersion =	prms.WorkspaceVersion;
		}

		public Task<IWorkspace> ExecuteAsync() {
			return Task.Run(() => {
				return CreateNewWorkspace();
			});
		}

		#region CreateNewWorkspace

		private IWorkspace CreateNewWorkspace() {
			PerformValidations();

			// The workspace object is built after validation, so it uses the converted network
			// path, and it always gets a newly generated local path.
			var workspace = mWorkspaceFactory.CreateWorkspace(mWorkspacePath, mWorkspaceFactory.GenerateNewLocalWorkspaceFullPath());
			InitializeWorkspace(workspace);

			// The old record for the same shared path is removed before the new one is added, so a
			// later lookup by shared path finds only the owner connection.
			DeleteOldWorkspaceConnection(workspace);
			RegisterNewWorkspaceConnection(workspace);
			var user = RegisterNewUser();

			// The event is published only after the connection and user are stored.
			MessageBus.PublishEvent(new ServerlessTeamworkWorkspaceCreated(workspace, user));

			return workspace;
		}

		#endregion

		#region PerformWorkspaceValidations

		private void PerformValidations() {
			ValidateWorkspacePath();
			ValidateWorkspaceFolder();
		}

		private void ValidateWorkspacePath() {
			// As when connecting, a local folder is replaced by its share path, and a folder that
			// isn't shared throws.
			if (mWorkspacePath.IsNetworkPath == false) {
				DirectoryPath networkPath = null;
				var result = FileSystemNetworkPathService.TryConvertToNeworkPath(mWorkspacePath, out networkPath);
				if (result == false) {
					throw new UserException(ErrorMessages.Workspaces.CannotUserFolderForSharedWorksaceNotNetworkPath(mWorkspacePath));
				}
				mWorkspacePath = networkPath;
			}

			if (mWorkspacePath.Length > WorkspaceFullPathMaxLength) {
				throw new UserException(ErrorMessages.Workspaces.CannotCreateWorkspacePathIsTooLong(mWorkspacePath, WorkspaceFullPathMaxLength));
			}
		}

		private void ValidateWorkspaceFolder() {
			var workspacePathExist = mFileSystem.DirectoryExists(mWorkspacePath);

			if (workspacePathExist == false) {
				// A folder created here skips the write permission and existing-workspace checks;
				// a failed create throws.
				if (mFileSystem.CreateDirectory(mWorkspacePath) == false) {
					throw new UserException(string.Format("Creating directory {0} failed", mWorkspacePath));
				}
			} else {
				if (FileSystemUtils.HasWritePermissionOnDirectory(mFileSystem, mWorkspacePath.FullPath) == false) {
					throw new UserException(string.Format("Write persmission to directory {0} is not allowed", mWorkspacePath));
				}
				// Unlike connecting, existing shared resources are an error here, so a workspace
				// is never created over another one.
				if (mWorkspaceResourceInitializer.CheckFolderForExistingSharedResources(mWorkspacePath)) {
					throw new UserException(string.Format("Workspace exists in {0}", mWorkspacePath));
				}
			}
		}

		#endregion

		#region RegisterNewUser

		private ServerlessTeamworkWorkspaceUser RegisterNewUser() {

			// The creator gets ReadWrite rights, and no user limit check is made.
			var newUser = new ServerlessTeamworkWorkspaceUser(mWorkspacePath, mApplicationGUID, mUserName, TeamworkWorkspaceUserRights.ReadWrite);
			mWorkspaceUsersDataProvider.AddNew(mWorkspacePath, newUser);

			return newUser;
		}

		#endregion

		#region DeleteOldWorkspaceConnection

		private void DeleteOldWorkspaceConnection(ServerlessTeamworkWorkspace workspace) {
			TeamworkWorkspaceConnection oldConnection = null;
			if (mConnectionsDataProvider.TryGet(workspace.WorkspacePath, out oldConnection)) {
				mConnectionsDataProvider.Remove(oldConnection);
				// The old local directory is deleted without recursion and without overriding
				// read-only attributes.
				mFileSystem.DeleteDirectory(oldConnection.LocalWorkspaceFullPath, overrideReadOnly: false, recursively: false);
			}
		}

		#endregion

		#region RegisterNewWorkspaceConnection

		private void RegisterNewWorkspaceConnection(ServerlessTeamworkWorkspace workspace) {
			var connection = new TeamworkWorkspaceConnection() {
				IsWorkspaceOwner = true,
				SharedWorkspaceFullPath = workspace.WorkspacePath.FullPath,
				LocalWorkspaceFullPath = workspace.LocalWorkspacePath.FullPath
			};

			mConnectionsDataProvider.Add(connection);
		}

		#endregion

		#region InitializeWorkspace

		private void InitializeWorkspace(ServerlessTeamworkWorkspace workspace) {
			// Resources are created before any metadata is written.
			mWorkspaceResourceInitializer.InitializeResources(workspace);

			mWorkspaceMetadataProvider.SetGuid(mWorkspacePath, GuidGenerator.NewGuid());
			mWorkspaceMetadataProvider.SetVersion(mWorkspacePath, mWorkspaceVersion);
			mWorkspaceMetadataProvider.SetMaxUsersCount(mWorkspacePath);
			// The password is stored only when it is neither null nor empty; otherwise no password
			// metadata is written.
			if (StringUtil.IsNullOrEmpty(mWorkspacePassword) == false) {
				mWorkspaceMetadataProvider.SetPassword(mWorkspacePath, mWorkspacePassword);
			}
		}

		#endregion

		private readonly IFileSystem mFileSystem;
		private readonly IWorkspaceFactory mWorkspaceFactory;

		private readonly IWorkspaceMetadataProvider mWorkspaceMetadataProvider;
		private readonly IWorkspaceConnectionsDataProvider mConnectionsDataProvider;
		private readonly TeamworkWorkspaceUsersDataProvider mWorkspaceUsersDataProvider;
		private readonly TeamworkWorkspaceResourceInitializer mWorkspaceResourceInitializer;

		private readonly string mUserName;
		private readonly Guid mApplicationGUID;
		private readonly string mWorkspacePassword;
		/// <summary>
		/// Not readonly because ValidateWorkspacePath may replace it with the network path.
		/// </summary>
		private DirectoryPath mWorkspacePath;
		private readonly int mWorkspaceVersion;
	}

	internal class CreateNewServerlessTeamworkWorkspaceActionParams {
		public DirectoryPath WorkspacePath { get; private set; }
		public string UserName { get; private set; }
		public string WorkspacePassword { get; private set; }
		public Guid ApplicationGUID { get; private set; }
		public int WorkspaceVersion { get; private set; }

		public CreateNewServerlessTeamworkWorkspaceActionParams(DirectoryPath workspacePath, string userName, string workspacePassword, Guid applicationGuid, int workspaceVersion) {
			WorkspacePath = workspacePath;
			UserName = userName;
			WorkspacePassword = workspacePassword;
			ApplicationGUID = applicationGuid;
			WorkspaceVersion = workspaceVersion;
		}
	}
}
