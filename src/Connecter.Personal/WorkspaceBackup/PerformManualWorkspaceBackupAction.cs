namespace Connecter.WorkspaceBackup
{
	using System;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Connecter.IO;
	using Connecter.Model.Personal;
	using Connecter.Services;
	using sybelio.IO;

	/// <summary>
	/// Backs the workspace up now into the backups directory of the settings. When that directory
	/// is not set or not writable the user is asked for one, and the choice is saved; declining
	/// ends the action with no backup (null result).
	/// </summary>
	internal class PerformManualWorkspaceBackupAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly BackupStorage mBackupStorage;
		private readonly IMessageDialog mMessageDialog;
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly IWorkspaceBackupper mWorkspaceBackupper;
		private readonly BackupSettingsProvider mSettingsProvider;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
		private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
		private readonly PerformManualWorkspaceBackupActionParams mParams;

		public PerformManualWorkspaceBackupAction(IFileSystem fileSystem, BackupStorage backupStorage, IMessageDialog messageDialog, IFolderBrowserDialog folderBrowserDialog,
			IWorkspaceBackupper workspaceBackupper, BackupSettingsProvider settingsProvider, IPopupNotificationsQueue popupNotificationsQueue,
			ILoadingDialogPresenterService loadingDialogPresenterService, PerformManualWorkspaceBackupActionParams prms)
		{
			mFileSystem = fileSystem;
			mBackupStorage = backupStorage;
			mMessageDialog = messageDialog;
			mFolderBrowserDialog = folderBrowserDialog;
			mWorkspaceBackupper = workspaceBackupper;
			mSettingsProvider = settingsProvider;
			mPopupNotificationsQueue = popupNotificationsQueue;
			mLoadingDialogPresenterService = loadingDialogPresenterService;
			mParams = prms;
		}

		public async Task<BackupWorkspaceResult> ExecuteAsync()
		{
			var settings = mSettingsProvider.Settings;
			DirectoryPath backupsDirectoryPath = settings.BackupsDirectoryPath;

			if (!await IsValidBackupsDirectoryAsync(backupsDirectoryPath).ConfigureAwait(false))
			{
				backupsDirectoryPath = await mFolderBrowserDialog.BrowseForFolderAsync("Select the folder for the workspace backups").ConfigureAwait(false);
				if (backupsDirectoryPath == null || string.IsNullOrEmpty(backupsDirectoryPath.FullPath))
				{
					return null;
				}

				if (!await IsValidBackupsDirectoryAsync(backupsDirectoryPath).ConfigureAwait(false))
				{
					await mMessageDialog.ShowErrorAsync("The selected folder cannot be written to").ConfigureAwait(false);
					return null;
				}

				settings.BackupsDirectoryPath = backupsDirectoryPath;
				mSettingsProvider.Settings = settings;
			}

			FilePath backupFilePath = mBackupStorage.CreateBackupFilePath(mParams.Workspace, backupsDirectoryPath, DateTime.Now);
			ILoadingDialog loadingDialog = await mLoadingDialogPresenterService.ShowLoadingDialogAsync("Backing up the workspace...").ConfigureAwait(false);
			BackupWorkspaceResult result;
			try
			{
				result = await mWorkspaceBackupper.BackupWorkspaceAsync(mParams.Workspace, backupFilePath, CancellationToken.None).ConfigureAwait(false);
			}
			catch (Exception)
			{
				mSettingsProvider.LastBackupAttemptData = new LastBackupAttemptData(DateTime.UtcNow, false);
				throw;
			}
			finally
			{
				await loadingDialog.StopLoadingAsync().ConfigureAwait(false);
			}

			mSettingsProvider.LastBackupAttemptData = new LastBackupAttemptData(DateTime.UtcNow, result.IsSuccessful);

			if (result.IsSuccessful)
			{
				mPopupNotificationsQueue.PushNotification("The workspace was backed up");
			}
			else
			{
				await mMessageDialog.ShowErrorAsync("The workspace backup failed: " + string.Join("; ", result.Errors.Select(e => e.ErrorMessage))).ConfigureAwait(false);
			}

			return result;
		}

		private Task<bool> IsValidBackupsDirectoryAsync(DirectoryPath directoryPath)
		{
			if (directoryPath == null || string.IsNullOrEmpty(directoryPath.FullPath))
			{
				return Task.FromResult(false);
			}
			return new BackupFolderValidator(mFileSystem, directoryPath).RunAsync();
		}
	}

	internal class PerformManualWorkspaceBackupActionParams
	{
		public IPersonalWorkspace Workspace { get; private set; }

		public PerformManualWorkspaceBackupActionParams(IPersonalWorkspace workspace)
		{
			Workspace = workspace;
		}
	}
}
