/*
 * Runs personal workspace backups, manual or scheduled, by building a one-shot action from the
 * injected services and awaiting it, then pruning old backups. A manual backup always prunes
 * afterwards, while a scheduled one prunes only if its result reports success. Each stage catches
 * and logs its own exceptions, so the returned tasks complete normally even when a backup fails.
 */
using Connecter.Model.Personal;
using Connecter.Services;
using Connecter.WorkspaceBackup;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Personal.Components.WorkspaceBackup
{
	internal class PersonalWorkspaceBackupper
	{
		/// <summary>
		/// These services are handed unchanged to every action; the class keeps no other state
		/// between calls.
		/// </summary>
		private readonly IFileSystem mFileSystem;
		private readonly IMessageDialog mMessageDialog;
		private readonly IFolderBrowserDialog mFolderBrowserDialog;
		private readonly IWorkspaceBackupper mWorkspaceBackupper;
		private readonly IPopupNotificationsQueue mPopupNotificationQueue;
		private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
		private readonly BackupSettingsProvider mBackupSettingsProvider;
		private readonly BackupStorage mBackupStorage;

		public PersonalWorkspaceBackupper(BackupStorage backupStorage, IFileSystem fileSystem, IMessageDialog messageDialog, IWorkspaceBackupper workspaceBackupper, IFolderBrowserDialog folderBrowserDialog, IPopupNotificationsQueue popupNotificationQueue, ILoadingDialogPresenterService loadingDialogPresenterService, BackupSettingsProvider settingsProvider)
		{
			mBackupStorage = backupStorage;
			mFileSystem = fileSystem;
			mMessageDialog = messageDialog;
			mWorkspaceBackupper = workspaceBackupper;
			mFolderBrowserDialog = folderBrowserDialog;
			mPopupNotificationQueue = popupNotificationQueue;
			mLoadingDialogPresenterService = loadingDialogPresenterService;
			mBackupSettingsProvider = settingsProvider;
		}

		public async Task BackupNowAsync(IPersonalWorkspace workspace)
		{
			try
			{
				// A fresh action is built per call, so nothing carries over from one backup to the
				// next; only the manual action gets the popup notification queue.
				var action = new PerformManualWorkspaceBackupAction
				(
					mFileSystem,
					mBackupStorage,
					mMessageDialog,
					mFolderBrowserDialog,
					mWorkspaceBackupper,
					mBackupSettingsProvider,
					mPopupNotificationQueue,
					mLoadingDialogPresenterService,
					new PerformManualWorkspaceBackupActionParams(workspace)
				);

				await action.ExecuteAsync().ConfigureAwait(false);
				// Pruning follows without checking the manual action's outcome; if the action
				// throws, pruning is skipped and the exception is logged below.
				await RemoveOldBackupsAsync(workspace).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				// The exception is swallowed here, so callers awaiting this task never see backup
				// errors.
				Log.Error(e, "Error while backing up");
			}
		}

		public async Task PerformNextScheduledBackupAsync(IPersonalWorkspace workspace)
		{
			try
			{
				var action = new ExecuteScheduledBackupAction
				(
					mFileSystem,
					mBackupStorage,
					mMessageDialog,
					mFolderBrowserDialog,
					mWorkspaceBackupper,
					mBackupSettingsProvider,
					mLoadingDialogPresenterService,
					new ExecuteScheduledBackupActionParams(workspace)
				);

				var result = await action.ExecuteAsync().ConfigureAwait(false);
				// A failed scheduled attempt never removes older backups, so earlier good copies
				// survive it.
				if (result.IsSuccessful)
					await RemoveOldBackupsAsync(workspace).ConfigureAwait(false);
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while performing next chedules backup");
			}
		}

		private async Task RemoveOldBackupsAsync(IPersonalWorkspace workspace)
		{
			try
			{
				// Settings are read fresh on each call, so a value stored through the provider's
				// setter applies to the next prune.
				var settings = mBackupSettingsProvider.Settings;

				var actionParams = new RemoveOldBackupsActionParams(workspace, settings.BackupsDirectoryPath, settings.MaxBackupsCount);
				var action = new RemoveOldBackupsAction(mFileSystem, mBackupStorage, actionParams);
				await action.ExecuteAsync().ConfigureAwait(false);
				int removedBackupsCount = action.RemovedBackups.Count();
			}
			catch (Exception e)
			{
				// Pruning has its own catch, so its failure is logged separately and never reaches
				// the callers' catch blocks.
				Log.Error(e, "Error while removing old backups");
			}
		}
	}
}
