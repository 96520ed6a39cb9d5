/*
 * Disconnects this application from a serverless workspace on a worker thread. It removes the
 * connection record for the workspace's shared path together with its local directory, then
 * deletes this application's user record from the workspace. Each step does nothing when its
 * record is absent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using sybelio.IO;

using Connecter.Teamwork.Serverless.DataAccess;

namespace Connecter.Teamwork.Serverless {
	internal class DisconnectFromWorkspaceAction {

		public DisconnectFromWorkspaceAction(IFileSystem fileSystem,
											 IWorkspaceConnectionsDataProvider connectionsDataProvider,
											 TeamworkWorkspaceUsersDataProvider workspaceUsersDataProvider,
											 DisconnectFromWorkspaceActionParams prms) {
			mFileSystem = fileSystem;
			mConnectionsDataProvider = connectionsDataProvider;
			mWorkspaceUsersDataProvider = workspaceUsersDataProvider;
			mParams = prms;
		}

		public Task ExecuteAsync() {
			return Task.Run(() => {
				RemoveConnection();
				RemoveUser();
				return;
			});
		}

		#region RemoveConnection

		/// <summary>
		/// The record is removed before its local directory is deleted, without recursion and
		/// without overriding read-only attributes.
		/// </summary>
		private void RemoveConnection() {
			TeamworkWorkspaceConnection connection = null;
			if (mConnectionsDataProvider.TryGet(Workspace.WorkspacePath, out connection)) {
				mConnectionsDataProvider.Remove(connection);
				mFileSystem.DeleteDirectory(connection.LocalWorkspaceFullPath, overrideReadOnly: false, recursively: false);
			}
		}

		#endregion

		#region RemoveUser

		private void RemoveUser() {
			// The user is looked up by the application GUID from the params, so users of other
			// applications stay in the workspace.
			var user = mWorkspaceUsersDataProvider.GetForApplication(Workspace.WorkspacePath, ApplicationGuid);
			if (user != null) {
				mWorkspaceUsersDataProvider.Delete(user);
			}
		}

		#endregion
		private readonly IFileSystem mFileSystem;
		private readonly IWorkspaceConnectionsDataProvider mConnectionsDataProvider;
		private readonly TeamworkWorkspaceUsersDataProvider mWorkspaceUsersDataProvider;
		private readonly DisconnectFromWorkspaceActionParams mParams;

		private Guid ApplicationGuid { get { return mParams.ApplicationGuid; } }
		private IServerlessTeamworkWorkspace Workspace { get { return mParams.Workspace; } }
	}
}
