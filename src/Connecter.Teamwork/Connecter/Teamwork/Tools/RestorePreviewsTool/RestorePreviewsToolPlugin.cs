/*
 * Restores missing previews into the active Teamwork workspace from another workspace that the
 * user picks, as a tool plugin loaded only while a Teamwork workspace is active. Run disables the
 * tool and registers the background reporter. RunActionAsync then merges personal and serverless
 * teamwork workspaces, asks the user to pick one with a button dialog, shows a notice and builds
 * and executes a RestorePreviewsFromWorkspaceAction. On success the user may restart the
 * application. Any exception is logged and reported, and the tool is re-enabled in every case.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Personal;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Teamwork.Tools.RestorePreviewsTool
{
	/// <summary>
	/// NonShared gives each import its own instance, so the reporter and the availability state
	/// belong to that instance alone.
	/// </summary>
	[Export(typeof(IToolPlugin))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class RestorePreviewsToolPlugin: ToolPluginBase
	{
		private const string ToolName = "Restore previews";
		private readonly ITeamworkModuleState mTeamworkModuleState;
		private readonly IFileSystem mFileSystem;
		private readonly IMessageDialog mMessageDialog;
		private readonly IMessageMediator mMessageMediator;
		private readonly IMultiButtonDialog mMultiButtonDialog;
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
		private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
		private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;
		/// <summary>
		/// Built once and reused: Run registers it and CreateActionAsync hands it to the action, so
		/// progress reaches the same process entry.
		/// </summary>
		private readonly BackgroundProcessReporter mBackgroundProcessReporter;

		[ImportingConstructor]
		// ReSharper disable once TooManyDependencies
		public RestorePreviewsToolPlugin(
			IFileSystem fileSystem,
			IMessageDialog messageDialog,
			IMessageMediator messageMediator,
			IMultiButtonDialog multiButtonDialog,
			IFolderBrowserDialog folderBrowserDialog,
			ITeamworkModuleState teamworkModuleState,
			IPersonalWorkspaceManager personalWorkspaceManager,
			IBackgroundProcessesManager backgroundProcessesManager,
			IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager) : base(ToolName, PluginAvailability.Enabled, ToolPluginGroups.Group4, 20d)
		{
			mFileSystem = fileSystem;
			mMessageDialog = messageDialog;
			mMessageMediator = messageMediator;
			mMultiButtonDialog = multiButtonDialog;
			mFolderBrowserDialog = folderBrowserDialog;

			mTeamworkModuleState = teamworkModuleState;
			mPersonalWorkspaceManager = personalWorkspaceManager;
			mBackgroundProcessesManager = backgroundProcessesManager;
			mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;

			mBackgroundProcessReporter = new BackgroundProcessReporter(
				ToolName,
				"Restores missing previews from existing workspace",
				BackgroundProcessStartupType.Manual,
				false,
				false,
				false,
				20,
				null,
				null);
		}

		/// <summary>
		/// Discarded when there is no active workspace or it is not Teamwork; CreateActionAsync
		/// reads ActiveWorkspace and ActiveUser, so it depends on this check.
		/// </summary>
		public override PluginInitResult Initialize()
		{
			if (mTeamworkModuleState.ActiveWorkspace != null && 
				mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork)
			{
				return PluginInitResult.Keep;
			}
			return PluginInitResult.Discard;
		}

		public override async void Run()
		{
			// Marks the tool unavailable while it runs; the finally block re-enables it after
			// success, cancellation or an exception.
			Availability = PluginAvailability.Disabled;
			try
			{
				mBackgroundProcessesManager.RegisterProcess(mBackgroundProcessReporter);

				var result = await RunActionAsync().ConfigureAwait(false);
				// A Canceled result, returned when no workspace was chosen, skips the restart
				// prompt.
				if (result == ActionResult.Success)
				{
					var restartResult = await mMessageDialog.ShowQuestionAsync("Restore successful\n\nYou need to restart Connecter", "Restart", "Do not restart").ConfigureAwait(false);
					if (restartResult == MessageDialogResult.Yes)
					{
						mMessageMediator.SendMessageAsync("RestartApplicationMessage");
					}
				}
			}
			catch (System.Exception ex)
			{
				Log.Error(ex, "Error while running tool ", ToolName);
				mMessageDialog.ShowErrorAsync("Error while running tool");
			}
			finally
			{
				Availability = PluginAvailability.Enabled;
			}
		}

		private async Task<ActionResult> RunActionAsync()
		{
			var sasPerworkspaces = await mPersonalWorkspaceManager.GetAllWorkspacesAsync().ConfigureAwait(false);
			var teamworkWorkspaces = await mServerlessTeamworkWorkspaceManager.GetAllWorkspacesAsync().ConfigureAwait(false);
			// Union drops duplicates by the default equality of the workspace objects and keeps
			// personal workspaces ahead of teamwork ones in the button order.
			var workspaces = sasPerworkspaces.Union(teamworkWorkspaces).ToArray();

			// Select  workspace for restore  
			var selectedWorkspace = await AskUserToSelectWorkspaceAsync(workspaces).ConfigureAwait(false);
			// Null when the dialog closes without a button press, including when the list is empty
			// and no buttons exist.
			if(selectedWorkspace == null)
				return ActionResult.Canceled;

			// ask for info
			await mMessageDialog.ShowInfoAsync(
					"This tool will run on the backgrond.\n\nTo check it's status to go Tools -> Process Manager and check {0}",
					ToolName,
					"No")
				.ConfigureAwait(false);

			var action = await CreateActionAsync(selectedWorkspace).ConfigureAwait(false);
			return await action.ExecuteAsync().ConfigureAwait(false);
		}

		private async Task<IWorkspace> AskUserToSelectWorkspaceAsync(IEnumerable<IWorkspace> allWorkspaces)
		{
			IWorkspace result = null;
			var multiButtonDialogOptions = new MultiButtonDialogOptions
			{
				Caption = "SELECT WORKSPACE",
				CloseOnButtonClick = true
			};

			// Each button's callback captures its own workspace and writes it to result; a
			// personal workspace at C:\W gets the label "(Personal) C:\W". CloseOnButtonClick ends
			// the dialog after one press.
			var workspaceButtons = allWorkspaces.Select(w => new ButtonInfo($"({w.WorkspaceType}) {w.Location}", () => result = w));
			multiButtonDialogOptions.SetButtons(workspaceButtons);
			await mMultiButtonDialog.ShowDialogAsync(multiButtonDialogOptions).ConfigureAwait(false);
			return result;
		}

		private async Task<RestorePreviewsFromWorkspaceAction> CreateActionAsync(IWorkspace workspace)
		{
			RestorePreviewsFromWorkspaceAction action = null;

			// Describes the active Teamwork workspace and its user, and is passed as the same
			// argument to the action in both branches.
			var userAccessData = new TeamworkWorkspaceAccessData(mTeamworkModuleState.ActiveUser, mTeamworkModuleState.ActiveWorkspace, mTeamworkModuleState.ApplicationGUID, false);
			// Personal workspaces need no access data of their own, so null is passed; any other
			// type is cast to IServerlessTeamworkWorkspace, and a failed cast throws into Run's
			// catch.
			if (workspace.WorkspaceType == WorkspaceType.Personal)
			{
				action = new RestorePreviewsFromWorkspaceAction(
					mFileSystem,
					mMessageDialog,
					mFolderBrowserDialog,
					mBackgroundProcessReporter,
					userAccessData,
					(Connecter.Model.Personal.IPersonalWorkspace)workspace,
					null
					); 
			}
			else
			{
				var serverlessWorkspace = (IServerlessTeamworkWorkspace)workspace;
				// The source workspace gets its own current user, so its access data can differ
				// from that of the active workspace.
				var user = await mServerlessTeamworkWorkspaceManager.GetCurrentUserForWorkspaceAsync(serverlessWorkspace).ConfigureAwait(false);
				var workspaceAccessData = new TeamworkWorkspaceAccessData(user, serverlessWorkspace, mTeamworkModuleState.ApplicationGUID, false);

				action = new RestorePreviewsFromWorkspaceAction(
					mFileSystem,
					mMessageDialog,
					mFolderBrowserDialog,
					mBackgroundProcessReporter,
					userAccessData,
					serverlessWorkspace,
					workspaceAccessData
					);
			}

			return action;
		}
	}
}
