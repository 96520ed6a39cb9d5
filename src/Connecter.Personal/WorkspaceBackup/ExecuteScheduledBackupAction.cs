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
	/// month after the last backup attempt (or at once when there was none), or at the next exit
	/// for NextExit, which then turns to None. The user is asked first and may skip this time;
	/// without a writable backups folder one is asked for. With no backup mode nothing is done.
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

			var shouldPerformBackup = await ShouldPerformBackupAsync(settings.BackupMode).ConfigureAwait(false);
			if (shouldPerformBackup == ShouldPerformBackupResult.TooEarlyForBackup)
			{
				return new ExecuteScheduledBackupActionResult(ExecuteScheduledBackupActionStatus.TooEarlyForBackup);
			}

			var status = shouldPerformBackup == ShouldPerformBackupResult.CancelledByUser
				? ExecuteScheduledBackupActionStatus.Cancelled
				: await PerformBackupAsync(settings).ConfigureAwait(false);

			// A skipped run counts as an attempt too, so the user is not asked again until the next backup is due.
			mSettingsProvider.LastBackupAttemptData = new LastBackupAttemptData(DateTime.UtcNow, status == ExecuteScheduledBackupActionStatus.Successful);
			if (settings.BackupMode == BackupMode.NextExit)
			{
				// NextExit means that one exit only.
				settings.BackupMode = BackupMode.None;
				mSettingsProvider.Settings = settings;
			}
			return new ExecuteScheduledBackupActionResult(status);
		}

		private async Task<ShouldPerformBackupResult> ShouldPerformBackupAsync(BackupMode backupMode)
		{
			if (!IsBackupDue(backupMode, mSettingsProvider.LastBackupAttemptData, DateTime.UtcNow))
			{
				return ShouldPerformBackupResult.TooEarlyForBackup;
			}

			var answer = await mMessageDialog.ShowQuestionAsync(BackupPresentationTexts.AutomaticBackup.AutomaticBackupIsScheduled(backupMode),
				BackupPresentationTexts.AutomaticBackup.YesDialogButtonCaption, BackupPresentationTexts.AutomaticBackup.NotDialogButtonCaption).ConfigureAwait(false);
			return answer == MessageDialogResult.Yes ? ShouldPerformBackupResult.Yes : ShouldPerformBackupResult.CancelledByUser;
		}

		private async Task<ExecuteScheduledBackupActionStatus> PerformBackupAsync(PersonalWorkspaceBackupSettings settings)
		{
			DirectoryPath backupsDirectoryPath = settings.BackupsDirectoryPath;
			if (!await IsValidBackupsDirectoryAsync(backupsDirectoryPath).ConfigureAwait(false))
			{
				backupsDirectoryPath = await mFolderBrowserDialog.BrowseForFolderAsync(BackupPresentationTexts.SelectBackupsFolder).ConfigureAwait(false);
				if (backupsDirectoryPath == null || string.IsNullOrEmpty(backupsDirectoryPath.FullPath))
				{
					return ExecuteScheduledBackupActionStatus.Cancelled;
				}

				if (!await IsValidBackupsDirectoryAsync(backupsDirectoryPath).ConfigureAwait(false))
				{
					await mMessageDialog.ShowErrorAsync(BackupPresentationTexts.CannotAccessBackupsFolder).ConfigureAwait(false);
					return ExecuteScheduledBackupActionStatus.FailedWidthInvalidDirectory;
				}

				settings.BackupsDirectoryPath = backupsDirectoryPath;
				mSettingsProvider.Settings = settings;
			}

			FilePath backupFilePath = mBackupStorage.CreateBackupFilePath(mParams.Workspace, backupsDirectoryPath, DateTime.Now);
			var cancellationTokenSource = new CancellationTokenSource();
			ILoadingDialog loadingDialog = await mLoadingDialogPresenterService.GetCreatingBackupDialog(cancellationTokenSource).ConfigureAwait(false);
			ExecuteScheduledBackupActionStatus status;
			try
			{
				var result = await mWorkspaceBackupper.BackupWorkspaceAsync(mParams.Workspace, backupFilePath, cancellationTokenSource.Token).ConfigureAwait(false);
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
				await loadingDialog.StopLoadingAsync().ConfigureAwait(false);
			}

			if (status == ExecuteScheduledBackupActionStatus.FailedWithValidationErrors || status == ExecuteScheduledBackupActionStatus.FailedWithUnexpectedError)
			{
				await mMessageDialog.ShowErrorAsync(BackupPresentationTexts.BackupFailed).ConfigureAwait(false);
			}
			return status;
		}

		private Task<bool> IsValidBackupsDirectoryAsync(DirectoryPath directoryPath)
		{
			if (directoryPath == null || string.IsNullOrEmpty(directoryPath.FullPath))
			{
				return Task.FromResult(false);
			}
			return new BackupFolderValidator(mFileSystem, directoryPath).RunAsync();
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
