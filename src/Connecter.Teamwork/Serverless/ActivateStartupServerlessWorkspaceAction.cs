/*
 * Restores, at application startup, the workspace connection that was last active. Execute reads
 * the last active connection record and builds a workspace object from its shared and local paths.
 * It checks that the shared folder exists, is writable and holds shared resources, brings the
 * workspace to the current format, and finds the user stored for this application's GUID. It then
 * opens an active connection and initializes the module state with that user and workspace. Only a
 * missing last connection yields the NotAvailable result; every failed check throws instead.
 */
using System;
using System.IO.Compression;
using sybelio.IO;
using Connecter.IO;
using Connecter.Teamwork.Serverless.DataAccess;

namespace Connecter.Teamwork.Serverless {
	internal class ActivateStartupServerlessWorkspaceAction {

		public ActivateStartupServerlessWorkspaceAction(
			IFileSystem fileSystem,
			IWorkspaceFactory workspaceFactory,
			ITeamworkModuleState teamworkModuleState,
			TeamworkWorkspaceUpdater workspaceUpdater,
			IWorkspaceConnectionsDataProvider connectionsDataProvider,
			IWorkspaceMetadataProvider workspaceMetadataDataProvider,
			IActiveWorkspaceConnectionsDataProvider activeConnectionDataProvider,
			TeamworkWorkspaceResourceInitializer workspaceResourceInitializer,
			TeamworkWorkspaceUsersDataProvider workspaceUsersDataProvider) {

			mFileSystem = fileSystem;
			mTeamworkModuleState = teamworkModuleState;
			mWorkspaceFactory = workspaceFactory;
			mWorkspaceUpdater = workspaceUpdater;
			mConnectionsDataProvider = connectionsDataProvider;
			mWorkspaceResourceInitializer = workspaceResourceInitializer;
			mWorkspaceMetadataDataProvider = workspaceMetadataDataProvider;
			mWorkspaceUsersDataProvider = workspaceUsersDataProvider;
			mActiveConnectionDataProvider = activeConnectionDataProvider;

			// Guid.Parse throws a FormatException when the module state's application GUID is not
			// a valid GUID string, so a bad value fails construction rather than Execute.
			mApplicationGUID = Guid.Parse(teamworkModuleState.ApplicationGUID);
		}

		public ActivateStartupServerlessWorkspaceActionResult Execute() {
			// Null when no connection was recorded as last active; this is the only path that
			// returns NotAvailable.
			var lastActiveWorkspace = TryGetLastActiveWorkspace();
			if (lastActiveWorkspace == null)
				return ActivateStartupServerlessWorkspaceActionResult.NotAvailable;

			// Validation runs before InitializeWorkspace so that a missing or read-only folder is
			// reported before any GUID, resource or version data is written into it.
			PerformWorkspaceValidations(lastActiveWorkspace);
			InitializeWorkspace(lastActiveWorkspace);
			// The lookup comes after initialization and throws WorkspaceAccessException when this
			// application has no user record in the workspace.
			var workspaceUser = GetWorkspaceUser(lastActiveWorkspace);
			var connection = ActivateConnection(lastActiveWorkspace, workspaceUser);
			// The module state is initialized only after Connect has returned, so a failed
			// connection leaves it untouched.
			mTeamworkModuleState.Initialize(workspaceUser, lastActiveWorkspace, null);

			return ActivateStartupServerlessWorkspaceActionResult.Successful(lastActiveWorkspace, workspaceUser, connection);
		}

		#region ApplyWorkspaceUpdate

		/// <summary>
		/// Compares the version stored in the workspace metadata with the version this updater
		/// supports. Example: stored 5 and current 4 throws; stored 3 and current 4 runs
		/// UpdateWorkspace; equal versions do nothing.
		/// </summary>
		private void ApplyWorkspaceUpdates(ServerlessTeamworkWorkspace workspace) {
			var workspaceVersion = 0L;
			mWorkspaceMetadataDataProvider.TryGetVersion(workspace.WorkspacePath, out workspaceVersion);
			var currentVersion = mWorkspaceUpdater.CurrentWorkspaceVersion;

			if (workspaceVersion > currentVersion) {
				throw new UserException("This workspace is not supported.\nCheck for Connecter updates and try again");
			}

			if (workspaceVersion < currentVersion) {
				mWorkspaceUpdater.UpdateWorkspace(workspace);
			}
		}

		#endregion

		#region TryGetLastActiveWorkspace

		private ServerlessTeamworkWorkspace TryGetLastActiveWorkspace() {
			TeamworkWorkspaceConnection connection = null;
			if (mConnectionsDataProvider.TryGetLastActiveConnection(out connection)) {
				return mWorkspaceFactory.CreateWorkspace(connection.SharedWorkspaceFullPath.ToDirectoryPath(), connection.LocalWorkspaceFullPath.ToDirectoryPath());
			}
			return null;
		}

		#endregion

		#region PerformWorkspaceValidations

		private void PerformWorkspaceValidations(ServerlessTeamworkWorkspace workspace) {
			var workspacePath = workspace.WorkspacePath;

			if (mFileSystem.DirectoryExists(workspacePath) == false) {
				throw new UserException(string.Format("Workspace {0} doesn't exist", workspacePath));
			}

			if (FileSystemUtils.HasWritePermissionOnDirectory(mFileSystem, workspacePath.FullPath) == false) {
				throw new UserException(string.Format("Write persmission to workspace {0} is not allowed", workspacePath));
			}

			if (mWorkspaceResourceInitializer.CheckFolderForExistingSharedResources(workspacePath) == false) {
				throw new UserException(string.Format("Workspace {0} is invalid", workspacePath));
			}
		}

		#endregion

		#region InitializeWorkspace

		/// <summary>
		/// Order matters: a GUID is ensured first and resources are created next. The format update
		/// then runs on the initialized resources, and post-update actions run on every startup,
		/// even when no update was needed.
		/// </summary>
		private void InitializeWorkspace(ServerlessTeamworkWorkspace workspace) {
			EnsureWorkspaceHasGuid(workspace);
			mWorkspaceResourceInitializer.InitializeResources(workspace);
			ApplyWorkspaceUpdates(workspace);
			mWorkspaceUpdater.RunPostUpdateActions(workspace);
		}

		/// <summary>
		/// A fresh GUID is generated and stored only when none is stored yet, so an existing
		/// workspace keeps its identity across startups.
		/// </summary>
		private void EnsureWorkspaceHasGuid(ServerlessTeamworkWorkspace workspace) {
			Guid workspaceGuid;
			if (mWorkspaceMetadataDataProvider.TryGetGuid(workspace.WorkspacePath, out workspaceGuid) == false) {
				workspaceGuid = GuidGenerator.NewGuid();
				mWorkspaceMetadataDataProvider.SetGuid(workspace.WorkspacePath, workspaceGuid);
			}
		}

		#endregion


		private ServerlessTeamworkWorkspaceUser GetWorkspaceUser(ServerlessTeamworkWorkspace workspace) {
			var user = mWorkspaceUsersDataProvider.GetForApplication(workspace.WorkspacePath, mApplicationGUID);
			if (user == null) {
				throw new WorkspaceAccessException("This user cannot access this workspace");
			}
			return user;
		}

		#region ActivateConnection

		/// <summary>
		/// Connect is called before the connection is returned. The connection travels through the
		/// result as IDisposable, so the caller can end it by disposing it.
		/// </summary>
		private ServerlessWorkspaceActiveConnection ActivateConnection(ServerlessTeamworkWorkspace workspace, ServerlessTeamworkWorkspaceUser user) {
			var connection = new ServerlessWorkspaceActiveConnection(user, workspace, mActiveConnectionDataProvider);
			connection.Connect();
			return connection;
		}

		#endregion

		private readonly IFileSystem mFileSystem;
		private readonly IWorkspaceFactory mWorkspaceFactory;
		private readonly ITeamworkModuleState mTeamworkModuleState;

		private readonly IWorkspaceMetadataProvider mWorkspaceMetadataDataProvider;
		private readonly IWorkspaceConnectionsDataProvider mConnectionsDataProvider;
		private readonly IActiveWorkspaceConnectionsDataProvider mActiveConnectionDataProvider;
		private readonly TeamworkWorkspaceUpdater mWorkspaceUpdater;
		private readonly TeamworkWorkspaceResourceInitializer mWorkspaceResourceInitializer;
		private readonly TeamworkWorkspaceUsersDataProvider mWorkspaceUsersDataProvider;

		private readonly Guid mApplicationGUID;
	}

	/// <summary>
	/// Outcome of Execute: either the shared NotAvailable instance with every property null, or a
	/// filled instance from Successful. The private constructor limits creation to these two paths.
	/// </summary>
	internal class ActivateStartupServerlessWorkspaceActionResult {

		public static readonly ActivateStartupServerlessWorkspaceActionResult NotAvailable = new ActivateStartupServerlessWorkspaceActionResult();

		public static ActivateStartupServerlessWorkspaceActionResult Successful(IServerlessTeamworkWorkspace workspace, IServerlessTeamworkWorkspaceUser user, IDisposable activeConnection) {
			return new ActivateStartupServerlessWorkspaceActionResult() {
				Workspace = workspace,
				User = user,
				ActiveConnection = activeConnection
			};
		}

		public IServerlessTeamworkWorkspace Workspace { get; private set; }
		public IServerlessTeamworkWorkspaceUser User { get; private set; }
		public IDisposable ActiveConnection { get; private set; }

		/// <summary>
		/// Depends only on Workspace. Execute always passes the non-null workspace it built to
		/// Successful, so for Execute's results this is true only for NotAvailable.
		/// </summary>
		public bool WorkspaceNotAvailable { get { return Workspace == null; } }

		ActivateStartupServerlessWorkspaceActionResult() { }
	}
}
