/*
 * Connects this application, on a worker thread, to an existing serverless workspace in a shared
 * folder. The folder path is first turned into a network path and then checked for length,
 * existence, write access and existing shared resources. If this application's GUID has no user
 * record yet, a read-only user is added, subject to the workspace's user limit. A connection
 * record is then reused or created, and a workspace object is built from its shared and local
 * paths.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using sybelio.IO;
using Connecter.IO;
using Connecter.Teamwork.Serverless.DataAccess;

namespace Connecter.Teamwork.Serverless {
	internal class ConnectToServerlessTeamworkWorkspaceAction {
		private const bool ShouldPerformValidations = true;
		/// <summary>
		/// The directory maximum less 100 characters; because the check uses &gt;, a path of
		/// exactly this length passes and one more character fails.
		/// </summary>
		private int WorkspaceFullPathMaxLength { get { return PathUtil.MaxDirectoryFullPathLength - /* have to have some safe margin */ 100; } }

		public ConnectToServerlessTeamworkWorkspaceAction(IFileSystem fileSystem,
														  IWorkspaceFactory workspaceFactory,
														  IWorkspaceMetadataProvider workspaceMetadataProvider,
														  IWorkspaceConnectionsDataProvider connectionsDataProvider,
														  TeamworkWorkspaceUsersDataProvider workspaceUsersDataProvider,
														  TeamworkWorkspaceResourceInitializer workspaceResourceInitializer,
														  ConnectToServerlessTeamworkWorkspaceActionParams prms) {
			mFileSystem = fileSystem;
			mWorkspaceFactory = workspaceFactory;
			mConnectionDataProvider = connectionsDataProvider;
			mWorkspaceMetadataProvider = workspaceMetadataProvider;
			mWorkspaceResourceInitializer = workspaceResourceInitializer;
			mWorkspaceUsersDataProvider = workspaceUsersDataProvider;

			mUserName = prms.UserName;
			mWorkspacePath = prms.WorkspacePath;
			mApplicationGuid = prms.ApplicationGuid;
		}

		public Task<IWorkspace> ExecuteAsync() {
			return Task.Run(() => {
				return ConnectToWorkspace();
			});
		}

		#region ConnectToWorkspace

		/// <summary>
		/// Validation comes before user registration so nothing is written to a folder that failed
		/// the checks; the connection record is created last.
		/// </summary>
		private IWorkspace ConnectToWorkspace() {
			PerformValidations();
			RegisterNewUser();

			var workspaceConnection = GetOrAddNewWorkspaceConnection();
			return mWorkspaceFactory.CreateWorkspace(workspaceConnection.SharedWorkspaceFullPath.ToDirectoryPath(), 
													 workspaceConnection.LocalWorkspaceFullPath.ToDirectoryPath());
		}

		#endregion

		#region PerformValidations

		private void PerformValidations() {
			ValidateWorkspacePath();
			ValidateWorkspace();
		}

		private void ValidateWorkspacePath() {
			// A local path is replaced by the share path of the same folder, so every later check
			// and the stored connection use the network form. A folder that isn't shared fails
			// here.
			if (mWorkspacePath.IsNetworkPath == false) {
				string networkPath = null;
				var result = FileSystemNetworkPathService.TryConvertToNeworkPath(mWorkspacePath.FullPath, out networkPath);
				if (result == false) {
					throw new UserException(string.Format("Connecting to {0} failed. This folder is not a network folder or it is not shared", mWorkspacePath.FullPath));
				}
				mWorkspacePath = networkPath.ToDirectoryPath();
			}

			// Length is checked after conversion, on the network path.
			if (mWorkspacePath.FullPath.Length > WorkspaceFullPathMaxLength) {
				throw new UserException(string.Format("Connecting to {0} failed. Path is longer than {1}", mWorkspacePath, WorkspaceFullPathMaxLength));
			}
		}

		private void ValidateWorkspace() {
			if (mFileSystem.DirectoryExists(mWorkspacePath) == false) {
				throw new UserException(string.Format("Connecting to {0} failed. Directory doesn't exist", mWorkspacePath));
			}
			if (FileSystemUtils.HasWritePermissionOnDirectory(mFileSystem, mWorkspacePath.FullPath) == false) {
				throw new UserException(string.Format("Connecting to {0} failed. Write permission denied", mWorkspacePath));
			}
			// Connecting requires shared resources to be present already; creating a workspace
			// requires the opposite.
			if (mWorkspaceResourceInitializer.CheckFolderForExistingSharedResources(mWorkspacePath) == false) {
				throw new UserException(string.Format("Connecting to {0} failed. This folder doens't contain valid workspace", mWorkspacePath));
			}
		}

		#endregion

		#region RegisterNewUser

		private void RegisterNewUser() {
			// A user already registered for this application GUID is kept as is and skips the
			// limit check, so reconnecting works even when the workspace is full.
			var existingUser = mWorkspaceUsersDataProvider.GetForApplication(mWorkspacePath, mApplicationGuid);
			if (existingUser == null) {
				VerifiUsersLimitItNotReached();

				// Users who join by connecting get Read rights only.
				var newUser = new ServerlessTeamworkWorkspaceUser(mWorkspacePath, mApplicationGuid, mUserName, TeamworkWorkspaceUserRights.Read);
				mWorkspaceUsersDataProvider.AddNew(mWorkspacePath, newUser);
			}
		}

		private void VerifiUsersLimitItNotReached() {
			var hasMaxUsersLimit = mWorkspaceMetadataProvider.HasMaxUsersLimit(mWorkspacePath);
			if (hasMaxUsersLimit) {
				var existingUsersCount = mWorkspaceUsersDataProvider.GetUsersCount(mWorkspacePath);
				// The limit applies only when the metadata marks the workspace as limited. With 5
				// users the next new user is rejected; with 4 it is added.
				if (existingUsersCount >= 5) {
					throw new WorkspaceUsersLimitReachedException();
				}
			}
		}

		#endregion

		#region GetOrAddNewWorkspaceConnection

		private TeamworkWorkspaceConnection GetOrAddNewWorkspaceConnection() {
			TeamworkWorkspaceConnection connection = null;
			// Connections are keyed by the shared network path; an existing record keeps its local
			// path.
			if (mConnectionDataProvider.TryGet(mWorkspacePath, out connection) == false) {
				var localWorkspacePath = mWorkspaceFactory.GenerateNewLocalWorkspaceFullPath();
				// IsWorkspaceOwner is false here, while creating a workspace sets it to true.
				connection = new TeamworkWorkspaceConnection {
					IsWorkspaceOwner = false,
					SharedWorkspaceFullPath = mWorkspacePath.FullPath,
					LocalWorkspaceFullPath = localWorkspacePath.FullPath
				};
				mConnectionDataProvider.Add(connection);
			}
			return connection;
		}

		#endregion

		private readonly IFileSystem mFileSystem;
		private readonly IWorkspaceFactory mWorkspaceFactory;

		private readonly IWorkspaceMetadataProvider mWorkspaceMetadataProvider;
		private readonly IWorkspaceConnectionsDataProvider mConnectionDataProvider;
		private readonly TeamworkWorkspaceUsersDataProvider mWorkspaceUsersDataProvider;
		private readonly TeamworkWorkspaceResourceInitializer mWorkspaceResourceInitializer;

		private readonly string mUserName;
		private readonly Guid mApplicationGuid;
		/// <summary>
		/// Not readonly because ValidateWorkspacePath may replace it with the network path.
		/// </summary>
		private DirectoryPath mWorkspacePath;
	}

	internal class ConnectToServerlessTeamworkWorkspaceActionParams {

		public string UserName { get; private set; }
		public Guid ApplicationGuid { get; private set; }
		public DirectoryPath WorkspacePath { get; private set; }

		public ConnectToServerlessTeamworkWorkspaceActionParams(DirectoryPath workspacePath, string userName, Guid applicationGuid) {
			WorkspacePath = workspacePath;
			UserName = userName;
			ApplicationGuid = applicationGuid;
		}
	}
}
