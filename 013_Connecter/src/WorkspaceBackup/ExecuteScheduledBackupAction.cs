namespace Connecter.WorkspaceBackup
{
	using System;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Connecter.Components.PersonalWorkspaceBackup;
	using Connecter.IO;
	using Connecter.Model.Personal;
	using Connecter.Services;
	using sybelio.IO;

	/// <summary>
	/// Backs the workspace up when the settings' backup mode says one is due: a day, a week or a
	/// month after the last backup attempt (or at once when there was none), or at every run for
	/// NextExit. With no backup mode nothing is done.
	/// </summary>
	internal class ExecuteScheduledBackupAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly BackupStorage mBackupStorage;
		private readonly IMessageDialog mMessageDialog;
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly IWorkspaceBackupper mWorkspaceBackupper;
		private readonly BackupSettingsProvider mSettingsProvider;
		private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
		private readonly ExecuteScheduledBackupActionParams mParams;

		public ExecuteScheduledBackupAction(IFileSystem fileSystem, BackupStorage backupStorage, IMessageDialog messageDialog, IFolderBrowserDialog folderBrowserDialog,
			IWorkspaceBackupper workspaceBackupper, BackupSettingsProvider settingsProvider, ILoadingDialogPresenterService loadingDialogPresenterService,
			ExecuteScheduledBackupActionParams prms)
		{
			mFileSystem = fileSystem;
			mBackupStorage = backupStorage;
			mMessageDialog = messageDialog;
			mFolderBrowserDialog = folderBrowserDialog;
			mWorkspaceBackupper = workspaceBackupper;
			mSettingsProvider = settingsProvider;
			mLoadingDialogPresenterService = loadingDialogPresenterService;
			mParams = prms;
		}

		public async Task<ExecuteScheduledBackupActionResult> ExecuteAsync()
		{
			var settings = mSettingsProvider.Settings;
			if (settings.BackupMode == BackupMode.None)
			{
				return new ExecuteScheduledBackupActionResult(ExecuteScheduledBackupActionStatus.None);
			}

			if (!IsBackupDue(settings.BackupMode, mSettingsProvider.LastBackupAttemptData, DateTime.UtcNow))
			{
				return new ExecuteScheduledBackupActionResult(ExecuteScheduledBackupActionStatus.TooEarlyForBackup);
			}

			DirectoryPath backupsDirectoryPath = settings.BackupsDirectoryPath;
			if (backupsDirectoryPath == null || string.IsNullOrEmpty(backupsDirectoryPath.FullPath)
				|| !await new BackupFolderValidator(mFileSystem, backupsDirectoryPath).RunAsync().ConfigureAwait(false))
			{
				mSettingsProvider.LastBackupAttemptData = new LastBackupAttemptData(DateTime.UtcNow, false);
				await mMessageDialog.ShowErrorAsync("The scheduled workspace backup was not made: the backup folder is not set or cannot be written to").ConfigureAwait(false);
				return new ExecuteScheduledBackupActionResult(ExecuteScheduledBackupActionStatus.FailedWidthInvalidDirectory);
			}

			FilePath backupFilePath = mBackupStorage.CreateBackupFilePath(mParams.Workspace, backupsDirectoryPath, DateTime.Now);
			ILoadingDialog loadingDialog = await mLoadingDialogPresenterService.ShowLoadingDialogAsync("Backing up the workspace...").ConfigureAwait(false);
			ExecuteScheduledBackupActionStatus status;
			try
			{
				var result = await mWorkspaceBackupper.BackupWorkspaceAsync(mParams.Workspace, backupFilePath, CancellationToken.None).ConfigureAwait(false);
				status = result.IsSuccessful
					? ExecuteScheduledBackupActionStatus.Successful
					: result.Errors.Any(e => e.Type == WorkspaceBackupErrorType.ValidationError)
						? ExecuteScheduledBackupActionStatus.FailedWithValidationErrors
						: ExecuteScheduledBackupActionStatus.FailedWithUnexpectedError;
			}
			catch (OperationCanceledException)
			{
				status = ExecuteScheduledBackupActionStatus.Cancelled;
			}
			catch (Exception ex)
			{
				sybelio.Diagnostics.Log.Error(ex, "Error while performing the scheduled backup");
				status = ExecuteScheduledBackupActionStatus.FailedWithUnexpectedError;
			}
			finally
			{
				loadingDialog.StopLoading();
			}

			mSettingsProvider.LastBackupAttemptData = new LastBackupAttemptData(DateTime.UtcNow, status == ExecuteScheduledBackupActionStatus.Successful);
			return new ExecuteScheduledBackupActionResult(status);
		}

		internal static bool IsBackupDue(BackupMode backupMode, LastBackupAttemptData lastAttempt, DateTime utcNow)
		{
			if (backupMode == BackupMode.None)
			{
				return false;
			}
			if (backupMode == BackupMode.NextExit || lastAttempt == null)
			{
				return true;
			}

			DateTime last = lastAttempt.AttemptedAt;
			switch (backupMode)
			{
				case BackupMode.Daily:
					return utcNow >= last.AddDays(1);
				case BackupMode.Weekly:
					return utcNow >= last.AddDays(7);
				case BackupMode.Monthly:
					return utcNow >= last.AddMonths(1);
				default:
					return false;
			}
		}
	}

	internal class ExecuteScheduledBackupActionParams
	{
		public IPersonalWorkspace Workspace { get; private set; }

		public ExecuteScheduledBackupActionParams(IPersonalWorkspace workspace)
		{
			Workspace = workspace;
		}
	}

	internal class ExecuteScheduledBackupActionResult
	{
		public ExecuteScheduledBackupActionStatus Status { get; private set; }

		public bool IsSuccessful => Status == ExecuteScheduledBackupActionStatus.Successful;

		public ExecuteScheduledBackupActionResult(ExecuteScheduledBackupActionStatus status)
		{
			Status = status;
		}
	}
}
