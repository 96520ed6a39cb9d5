/*
 * Prepares and launches one feedback session. It gathers user, workspace, logs-folder,
 * feedback-type and integration details and writes them as indented JSON to the data file in the
 * data directory. It then starts the feedback application with that same directory. Execute runs
 * the two steps in that order. A failure while writing is only logged, so the application still
 * starts, even if the file is missing or stale. Any exception that escapes becomes a failed
 * OpenFeedbackerAppResult instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Extensibility.Integration;
using Connecter.IO;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using sybelio.IO;
using Newtonsoft.Json;

namespace Connecter.Components.Feedbacker
{
	internal class OpenFeedbackerAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;
		private readonly ITeamworkModuleState mTeamworkModuleState;
		private readonly IEnumerable<IIntegrationPluginDescriptor> mIntegrationDescriptors;

		private readonly OpenFeedbackerActionParams mParams;

		public OpenFeedbackerAction(IFileSystem fileSystem, ISettingsManager settingsManager, ITeamworkModuleState teamworkModuleState, IEnumerable<IIntegrationPluginDescriptor> integrationDescriptors, OpenFeedbackerActionParams prms)
		{
			mFileSystem = fileSystem;
			mSettingsManager = settingsManager;
			mTeamworkModuleState = teamworkModuleState;
			mIntegrationDescriptors = integrationDescriptors;
			mParams = prms;
		}

		public OpenFeedbackerAppResult Execute()
		{
			OpenFeedbackerAppResult result = null;

			try
			{
				WriteDataToFile();
				result = OpenApplication();
			}
			catch (Exception e)
			{
				result = OpenFeedbackerAppResult.Failed(e);
			}

			return result;
		}

		private void WriteDataToFile()
		{
			try
			{
				// Creating the directory first keeps the write from failing when the directory
				// does not exist yet.
				mFileSystem.CreateDirectoryIfNotExists(mParams.DataDirectoryPath);

				FilePath dataFilePath = mParams.DataDirectoryPath.GetFilePath(FeedbackerSettings.DataFileName);
				var data = CreateFeedbackerData();

				// Any exception raised while gathering data, for example a failed cast in
				// GetUserInfo, lands in this catch and skips the write.
				mFileSystem.WriteDataToFile(dataFilePath, JSONSerializer.Instance.SerializeToBytes(data, Newtonsoft.Json.Formatting.Indented));
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while writing feedbacker data");
			}
		}

		private FeedbackerData CreateFeedbackerData()
		{
			var data = new FeedbackerData
			{
				UserInfo = GetUserInfo(),
				WorkspaceInfo = GetWorkspaceData(),

				LogsDirectoryFullPath = mSettingsManager.LogsDirectory.FullPath,
				FeedbackType = mParams.FeedbackType,
				Integrations = TryGetIntegrations(),
			};

			return data;
		}

		private UserInfo GetUserInfo()
		{
			UserInfo userInfo = null;

			// User details are filled only for Teamwork and HostedTeamwork workspaces; otherwise
			// null is serialized. The workspace type is read from the teamwork state here, while
			// GetWorkspaceData reads the settings manager.
			if (mTeamworkModuleState.ActiveWorkspace != null)
			{
				switch (mTeamworkModuleState.ActiveWorkspace.WorkspaceType)
				{
					case WorkspaceType.Teamwork:
						// The cast assumes ActiveUser matches the workspace type. A mismatch
						// throws, which WriteDataToFile catches and logs.
						userInfo = GetUserInfo((IServerlessTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser);
						break;
					case WorkspaceType.HostedTeamwork:
						userInfo = GetUserInfo((IHostedTeamworkWorkspaceUser)mTeamworkModuleState.ActiveUser);
						break;
					default:
						break;
				}
			}

			return userInfo;
		}

		private UserInfo GetUserInfo(IHostedTeamworkWorkspaceUser user)
		{
			return new UserInfo
			{
				Name = user.Name,
				Email = user.Email
			};
		}

		/// <summary>
		/// Serverless users provide only a name, so Email stays null.
		/// </summary>
		private UserInfo GetUserInfo(IServerlessTeamworkWorkspaceUser user)
		{
			return new UserInfo
			{
				Name = user.UserName
			};
		}

		/// <summary>
		/// Always returns an object, empty when there is no active workspace. Type is set for any
		/// active workspace; Name is set only for HostedTeamwork.
		/// </summary>
		private WorkspaceInfo GetWorkspaceData()
		{
			var workspaceInfo = new WorkspaceInfo();

			IWorkspace workspace = mSettingsManager.ActiveWorkspace;

			if (workspace != null)
			{
				workspaceInfo.Type = WorkspaceTypeNameProvider.GetTypeName(workspace.WorkspaceType);

				if (workspace.WorkspaceType == WorkspaceType.HostedTeamwork)
				{
					var htWorkspace = (IHostedTeamworkWorkspace)workspace;
					workspaceInfo.Name = htWorkspace.DisplayName;
				}
			}

			return workspaceInfo;
		}

		/// <summary>
		/// The inner catch drops only the integration that failed. The outer catch covers failures
		/// while enumerating the descriptors themselves. In both cases the integrations collected
		/// so far are returned, possibly as an empty array.
		/// </summary>
		private IntegrationInfo[] TryGetIntegrations()
		{
			var integrations = new List<IntegrationInfo>();

			try
			{
				foreach (IIntegrationPluginDescriptor integrationDescriptor in mIntegrationDescriptors)
				{
					try
					{
						integrations.Add(CreateIntegrationInfo(integrationDescriptor));
					}
					catch (Exception e)
					{
						Log.Error(e, "Error while trying to get integration {0}", integrationDescriptor.DisplayName);
					}
				}
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while trying to get integrations");
			}

			return integrations.ToArray();
		}

		/// <summary>
		/// Projects each log to its full path. An exception here skips just this plugin through the
		/// caller's per-item catch.
		/// </summary>
		private IntegrationInfo CreateIntegrationInfo(IIntegrationPluginDescriptor descriptor)
		{
			return new IntegrationInfo
			{
				DisplayName = descriptor.DisplayName,
				DisplayOrderingPriority = descriptor.DisplayOrderingPriority,
				Logs = descriptor.Logs.Select(l => new IntegrationLogInfo
				{
					FileFullPath = l.FullPath
				}).ToArray()
			};
		}

		private OpenFeedbackerAppResult OpenApplication()
		{
			return FeedbackerApplication.Open(mParams.DataDirectoryPath);
		}
	}
}
