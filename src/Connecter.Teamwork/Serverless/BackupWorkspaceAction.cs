/*
 * Builds a zip backup of a serverless workspace on a worker thread. While holding the workspace
 * write lock, it copies the main, shared attributes, events and management databases and the users
 * folder into a random temporary directory. It then zips that directory into the temporary data
 * folder. Each copied database is checked with ValidateSQLiteDatabaseAction, and the zip is copied
 * to the requested path only when no errors were gathered. The temporary directory and zip are
 * removed in every case, including cancellation and exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using sybelio.IO;
using Connecter.IO;
using Connecter.DataAccess;

namespace Connecter.Teamwork.Serverless {
	internal class BackupWorkspaceAction {

		public BackupWorkspaceAction(IFileSystem fileSystem, ISettingsManager settingsManager, BackupWorkspaceActionParams prms) {
			mFileSystem = fileSystem;
			mSettingsManager = settingsManager;
			mBackupFilePath = prms.BackupFilePath;
			// The cast throws InvalidCastException for any other IServerlessTeamworkWorkspace
			// implementation, because the lock and the database paths are taken from the concrete
			// type.
			mWorkspace = (ServerlessTeamworkWorkspace)prms.Workspace;
			mCancellationToken = prms.Cancellation;

			// Both lists are filled during a run and never cleared, so use one instance per
			// backup.
			mCopiedDatabaseFilePaths = new List<FilePath>();
			mErrors = new List<WorkspaceBackupError>();
		}

		public Task<BackupWorkspaceResult> ExecuteAsync() {
			// Passing the token to Task.Run cancels the task if cancellation is requested before
			// it starts. Later ThrowIfCancellationRequested calls end it with
			// OperationCanceledException once the finally block has cleaned up.
			return Task.Run(() => {
				BackupWorkspaceResult result = null;
				var tempDirectoryPath = mSettingsManager.GetRandomTempDataDirectory();
				// The zip is built here under the destination's file name and copied out only
				// after validation, so the destination receives a file only from a run without
				// errors.
				var tempBackupFilePath = mSettingsManager.TemporaryDataDirectory.GetFilePath(mBackupFilePath.FileName);
				try {
					mFileSystem.CreateDirectoryIfNotExists(tempDirectoryPath);

					// note: We need to obtain a write lock on the workspace in order to copy the database files.
					// It also guarantees exculsive access to our workspace object. Don't remove!!!
					using (mWorkspace.AcquireWriteLock()) {
						CopyMainDatabase(tempDirectoryPath);
						CopySharedAttributesDatabase(tempDirectoryPath);
						CopyWorkspaceEventsDatabase(tempDirectoryPath);

						// Cancellation is checked while the lock is still held, between the
						// database copies.
						mCancellationToken.ThrowIfCancellationRequested();

						CopyWorkspaceManagementDatabase(tempDirectoryPath);
						CopyUsers(tempDirectoryPath);
					}

					// Zipping happens after the lock is released, so the workspace is blocked only
					// for the copies.
					ZipFile.CreateFromDirectory(tempDirectoryPath.FullPath, tempBackupFilePath.FullPath);

					mCancellationToken.ThrowIfCancellationRequested();
					// Validates the copies in the temporary directory, not the originals, so a
					// damaged database makes the backup fail. The users folder is not validated.
					ValidateDatabases();

					if (mErrors.Count == 0) {
						var copyResult = mFileSystem.CopyFile(tempBackupFilePath.FullPath, mBackupFilePath.FullPath);
						if (copyResult == false) {
							mErrors.Add(WorkspaceBackupError.OtherError("Copy file to destination failed"));
						}
					}

					// Errors come from validation or from the final copy; any single entry makes
					// the result Failed.
					if (mErrors.Any()) {
						result = BackupWorkspaceResult.Failed(mBackupFilePath, mErrors);
					} else {
						result = BackupWorkspaceResult.Successful(mBackupFilePath);
					}
				} finally {
					TryCleanupResources(tempDirectoryPath, tempBackupFilePath);
				}
				return result;
			}, mCancellationToken);
		}

		private void CopyMainDatabase(DirectoryPath destDirectoryPath) {
			var copiedFilePath = mFileSystem.CopyFile(mWorkspace.MainDatabasePath, destDirectoryPath, true);
			mCopiedDatabaseFilePaths.Add(copiedFilePath);
		}

		private void CopySharedAttributesDatabase(DirectoryPath destDirectoryPath) {
			var copiedFilePath = mFileSystem.CopyFile(mWorkspace.SharedAttributesDatabasePath, destDirectoryPath, true);
			mCopiedDatabaseFilePaths.Add(copiedFilePath);
		}

		private void CopyWorkspaceEventsDatabase(DirectoryPath destDirectoryPath) {
			var copiedFilePath = mFileSystem.CopyFile(mWorkspace.WorkspaceEventsDatabasePath, destDirectoryPath, true);
			mCopiedDatabaseFilePaths.Add(copiedFilePath);
		}

		private void CopyWorkspaceManagementDatabase(DirectoryPath destDirectoryPath) {
			FilePath sourceDatabasePath = mWorkspace.WorkspaceManagementDatabasePath;

			// Keeps the management database in the same relative subfolder it has under the
			// workspace. Example: workspace \\srv\ws with the database in \\srv\ws\a\b gives a\b,
			// so the copy goes to temp\a\b.
			var relatieSubFolderPath = mWorkspace.WorkspacePath.GetChildSubPath(sourceDatabasePath.DirectoryPath);
			var destPath = destDirectoryPath.GetChildDirectoryPath(relatieSubFolderPath);

			mFileSystem.CreateDirectoryIfNotExists(destPath);

			var copiedFilePath = mFileSystem.CopyFile(sourceDatabasePath, destPath, true);
			mCopiedDatabaseFilePaths.Add(copiedFilePath);
		}

		private void CopyUsers(DirectoryPath destDirectoryPath) {
			// The users directory keeps its relative location too, and is copied whole with
			// overwrite enabled.
			var relatieSubFolderPath = mWorkspace.WorkspacePath.GetChildSubPath(mWorkspace.UsersDirectoryPath);
			var destPath = destDirectoryPath.GetChildDirectoryPath(relatieSubFolderPath);
			mFileSystem.CopyDirectory(mWorkspace.UsersDirectoryPath, destPath, overwriteEnabled: true);
		}

		private void ValidateDatabases() {
			foreach (var copiedDbPath in mCopiedDatabaseFilePaths) {
				mCancellationToken.ThrowIfCancellationRequested();

				var validateAction = new ValidateSQLiteDatabaseAction(mFileSystem, new ValidateSQLiteDatabaseActionParams(copiedDbPath, mCancellationToken));
				validateAction.Execute();

				if (validateAction.HasErrors) {
					mErrors.AddRange(validateAction.Errors.Select(er => {
						return WorkspaceBackupError.ValidationError(er.ErrorMessage);
					}));
				}
			}
		}

		/// <summary>
		/// Each delete is wrapped on its own and exceptions are swallowed, so one failed delete
		/// doesn't skip the other or replace the run's result or exception.
		/// </summary>
		private void TryCleanupResources(DirectoryPath tempDirectoryPath, FilePath tampBackupFilePath) {
			try {
				mFileSystem.DeleteDirectory(tempDirectoryPath);
			} catch (Exception) {
			}
			try {
				mFileSystem.DeleteFile(tampBackupFilePath);
			} catch (Exception) {
			}
		}

		private readonly IFileSystem mFileSystem;
		private readonly ISettingsManager mSettingsManager;

		private readonly FilePath mBackupFilePath;
		private readonly ServerlessTeamworkWorkspace mWorkspace;
		private readonly CancellationToken mCancellationToken;
		private readonly List<FilePath> mCopiedDatabaseFilePaths;
		private readonly List<WorkspaceBackupError> mErrors;
	}

	internal class BackupWorkspaceActionParams {
		public BackupWorkspaceActionParams(IServerlessTeamworkWorkspace workspace, FilePath backupFilePath, CancellationToken cancellation) {
			Workspace = workspace;
			BackupFilePath = backupFilePath;
			Cancellation = cancellation;
		}

		public FilePath BackupFilePath { get; private set; }
		public IServerlessTeamworkWorkspace Workspace { get; private set; }
		public CancellationToken Cancellation { get; private set; }
	}
}
