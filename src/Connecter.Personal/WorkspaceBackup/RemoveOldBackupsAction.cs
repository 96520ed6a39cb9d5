namespace Connecter.WorkspaceBackup
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Connecter.Components.PersonalWorkspaceBackup;
	using Connecter.IO;
	using Connecter.Model.Personal;
	using sybelio.IO;

	/// <summary>
	/// Deletes the workspace's backups beyond the newest MaxBackupsCount. A count of zero or less
	/// keeps every backup.
	/// </summary>
	internal class RemoveOldBackupsAction
	{
		private readonly IFileSystem mFileSystem;
		private readonly BackupStorage mBackupStorage;
		private readonly RemoveOldBackupsActionParams mParams;
		private readonly List<BackupData> mRemovedBackups = new List<BackupData>();

		public IEnumerable<BackupData> RemovedBackups => mRemovedBackups;

		public RemoveOldBackupsAction(IFileSystem fileSystem, BackupStorage backupStorage, RemoveOldBackupsActionParams prms)
		{
			mFileSystem = fileSystem;
			mBackupStorage = backupStorage;
			mParams = prms;
		}

		public Task ExecuteAsync()
		{
			return Task.Run(() =>
			{
				if (mParams.MaxBackupsCount <= 0)
				{
					return;
				}

				var oldBackups = mBackupStorage.GetBackups(mParams.Workspace, mParams.BackupsDirectoryPath).Skip(mParams.MaxBackupsCount);
				foreach (var backup in oldBackups)
				{
					if (mFileSystem.DeleteFile(backup.BackupFilePath.FullPath, false))
					{
						mRemovedBackups.Add(backup);
					}
				}
			});
		}
	}

	internal class RemoveOldBackupsActionParams
	{
		public IPersonalWorkspace Workspace { get; private set; }
		public DirectoryPath BackupsDirectoryPath { get; private set; }
		public int MaxBackupsCount { get; private set; }

		public RemoveOldBackupsActionParams(IPersonalWorkspace workspace, DirectoryPath backupsDirectoryPath, int maxBackupsCount)
		{
			Workspace = workspace;
			BackupsDirectoryPath = backupsDirectoryPath;
			MaxBackupsCount = maxBackupsCount;
		}
	}
}
