/*
 * Wraps a BackgroundProcessReporter for the backup tool and turns backup lifecycle events into its
 * status, start and stop flags, message, activity entries and errors. The caller constructs it,
 * then calls RegisterProcess to hand the reporter to the manager. The transition methods always
 * set CanStart and CanStop to opposite values. An Errored status goes back to Running only through
 * a later successful backup.
 */
namespace Connecter.WorkspaceBackup
{
	using Extensibility;
	using System;

	internal class WorkspaceBackupBackgroundProcessReporter
	{
		private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
		private readonly BackgroundProcessReporter mBackgroundProcessReporter;

		public BackgroundProcessStatus Status
		{
			get { return mBackgroundProcessReporter.Status; }
			set { mBackgroundProcessReporter.Status = value; }
		}

		public WorkspaceBackupBackgroundProcessReporter(IBackgroundProcessesManager backgroundProcessesManager, string toolName)
		{
			mBackgroundProcessesManager = backgroundProcessesManager;
			// The process starts as Manual with both start and stop disabled until a transition
			// method enables one; 20 is passed as the activities limit.
			mBackgroundProcessReporter = new BackgroundProcessReporter
			(
				name: toolName,
				description: "Performs workspace backups",
				startupType: BackgroundProcessStartupType.Manual,
				canStart: false,
				canStop: false,
				maxActivitiesCount: 20
			);
		}

		public void RegisterProcess()
		{
			mBackgroundProcessesManager.RegisterProcess(mBackgroundProcessReporter);
		}

		public void TransitionToStartedState()
		{
			mBackgroundProcessReporter.CanStop = true;
			mBackgroundProcessReporter.CanStart = false;
			mBackgroundProcessReporter.Status = BackgroundProcessStatus.Running;
		}

		public void TransitionToStoppedState()
		{
			mBackgroundProcessReporter.CanStop = false;
			mBackgroundProcessReporter.CanStart = true;
			// Clearing the message means a "Backup failed" text left by BackupFailed does not stay
			// on a stopped process.
			mBackgroundProcessReporter.Message = string.Empty;
			mBackgroundProcessReporter.Status = BackgroundProcessStatus.Stopped;
		}

		public void BackupSucessful()
		{
			// Only Errored is reset to Running; a Stopped status is left untouched, so a success
			// while stopped does not make the process look started.
			if (Status == BackgroundProcessStatus.Errored)
				Status = BackgroundProcessStatus.Running;

			mBackgroundProcessReporter.RegisterActivity("Backup successful.");
		}

		public void BackupFailed()
		{
			mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
			mBackgroundProcessReporter.Message = "Backup failed";
			// The message is reused as the activity text so the two always match.
			mBackgroundProcessReporter.RegisterActivity(mBackgroundProcessReporter.Message);
		}

		public void StartFailed(Exception ex)
		{
			mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
			// Start and stop failures set Errored, whereas UnexpectedErrorWhilePerformingBackup
			// and the removal error method only add an error and leave the status unchanged.
			mBackgroundProcessReporter.AddError("Error while starting {0}", ex.Message);
		}

		public void StopFailed(Exception ex)
		{
			mBackgroundProcessReporter.Status = BackgroundProcessStatus.Errored;
			mBackgroundProcessReporter.AddError("Error while stopping {0}", ex.Message);
		}

		public void UnexpectedErrorWhilePerformingBackup(Exception ex)
		{
			mBackgroundProcessReporter.AddError("Error while performing backup: {0}", ex.Message);
		}

		public void OldBackupsRemoved(int removedBackupsCount)
		{
			// The suffix picks the plural, e.g. 1 gives "1 old backup removed" and 3 gives "3 old
			// backups removed".
			mBackgroundProcessReporter.RegisterActivity("{0} old backup{1} removed", removedBackupsCount, removedBackupsCount == 1 ? "" : "s");
		}

		public void UnexptectedErrorWhileRemovingOldBackups(Exception ex)
		{
			mBackgroundProcessReporter.AddError("Error while removing old backups: {0}", ex.Message);
		}
	}
}
