namespace Connecter.WorkspaceBackup
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using Connecter.Components.PersonalWorkspaceBackup;
	using Connecter.IO;
	using sybelio.IO;

	/// <summary>
	/// Names the backup files of a workspace in a backups directory and finds them again: each file
	/// is "&lt;workspace folder name&gt;_backup_&lt;local time&gt;.zip", so backups of several workspaces
	/// can share one directory and each is dated by its name.
	/// </summary>
	internal class BackupStorage
	{
		private const string BackupFileMarker = "_backup_";
		private const string BackupFileExtension = ".zip";
		private const string TimestampFormat = "yyyy-MM-dd_HH-mm-ss";

		private readonly IFileSystem mFileSystem;

		public BackupStorage(IFileSystem fileSystem)
		{
			mFileSystem = fileSystem;
		}

		public FilePath CreateBackupFilePath(IFileSystemWorkspace workspace, DirectoryPath backupsDirectoryPath, DateTime backupTime)
		{
			string fileName = GetBackupFilePrefix(workspace) + backupTime.ToString(TimestampFormat, CultureInfo.InvariantCulture) + BackupFileExtension;
			return backupsDirectoryPath.GetFilePath(fileName);
		}

		/// <summary>
		/// The workspace's backups in the directory, newest first. A missing directory has none.
		/// </summary>
		public IEnumerable<BackupData> GetBackups(IFileSystemWorkspace workspace, DirectoryPath backupsDirectoryPath)
		{
			if (backupsDirectoryPath == null || string.IsNullOrEmpty(backupsDirectoryPath.FullPath) || !mFileSystem.DirectoryExists(backupsDirectoryPath.FullPath))
			{
				return Enumerable.Empty<BackupData>();
			}

			string prefix = GetBackupFilePrefix(workspace);
			var backups = new List<BackupData>();
			foreach (string fileFullPath in mFileSystem.GetFiles(backupsDirectoryPath.FullPath, prefix + "*" + BackupFileExtension, SearchOption.TopDirectoryOnly))
			{
				string name = Path.GetFileNameWithoutExtension(fileFullPath);
				DateTime backupTime;
				if (name.Length > prefix.Length
					&& DateTime.TryParseExact(name.Substring(prefix.Length), TimestampFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out backupTime))
				{
					backups.Add(new BackupData(FilePath.Create(fileFullPath), backupTime));
				}
			}

			return backups.OrderByDescending(b => b.BackupFinishedAt).ToArray();
		}

		public BackupData GetLastBackup(IFileSystemWorkspace workspace, DirectoryPath backupsDirectoryPath)
		{
			return GetBackups(workspace, backupsDirectoryPath).FirstOrDefault();
		}

		private static string GetBackupFilePrefix(IFileSystemWorkspace workspace)
		{
			string name = Path.GetFileName(workspace.WorkspacePath.FullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
			return name + BackupFileMarker;
		}
	}
}
