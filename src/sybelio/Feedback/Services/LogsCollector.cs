/*
 * Copies selected log files into a fresh directory under the user's temp path and reports each
 * copy. Run gets the file list from directories or explicit paths, the list is trimmed to the
 * configured limit, a temp directory is created, and each file is copied into it. In archive mode
 * the copies are then replaced by a single zip. mLogFilePaths is never cleared, so a second Run on
 * one instance adds to the first run's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace sybelio.Feedback.Services
{
	internal class LogsCollector
	{
		readonly CollectLogsParams mParams;
		readonly List<string> mLogFilePaths;
		string mCurrentUserTempDirPath;
		string mTempDir;

		public LogsCollector(CollectLogsParams prms)
		{
			mParams = prms;
			mLogFilePaths = new List<string>();
			mTempDir = string.Empty;
		}

		public CollectLogsResult Run()
		{
			CollectLogsResult result = null;
			if (mParams.Mode == CollectLogsMode.FromDirectories) {
				if (HasExistingLogsDirs()) {
					List<string> logFilePaths = GetAllLogFilePathsFromLogDirs();
					result = CollectLogs(logFilePaths);
				} else {
					// Succeeds if at least one directory exists; missing ones are skipped when
					// enumerating below.
					result = CollectLogsResult.Failed("logs directories does not exist");
				}
			} else {
				result = CollectLogs(mParams.LogFilePaths.ToList());
			}
			return result;
		}

		private bool HasExistingLogsDirs()
		{
			return mParams.LogDirPaths.Any(d => Directory.Exists(d));
		}

		private CollectLogsResult CollectLogs(List<string> logFilePaths)
		{
			CollectLogsResult result;
			// An empty list returns a successful result with no temporary directory, so there is
			// nothing to clean up.
			if (logFilePaths.Count == 0) {
				result = CollectLogsResult.WithoutLogs();
			} else {
				DetermineWhichLogsToCollect(logFilePaths);
				bool isTempDirCreationSuccessful = TryCreateTempDirectory();
				if (isTempDirCreationSuccessful) {
					result = CopyLogsToTempDir();
				} else {
					result = CollectLogsResult.Failed("could not create directory: " + mTempDir);
				}
			}
			return result;
		}

		private List<string> GetAllLogFilePathsFromLogDirs()
		{
			var result = new List<string>();
			foreach (string dirPath in mParams.LogDirPaths) {
				if (!Directory.Exists(dirPath)) {
					continue;
				}
				string[] logFilePaths = Directory.GetFiles(dirPath, mParams.FileSearchPattern);
				result.AddRange(logFilePaths);
			}
			return result;
		}

		private void DetermineWhichLogsToCollect(List<string> allLogs)
		{
			if (CanCollectAllLogs(allLogs)) {
				mLogFilePaths.AddRange(allLogs);
				return;
			}

			TakeMaxNumberOfLogs(allLogs);
		}

		private bool CanCollectAllLogs(List<string> allLogs)
		{
			// A limit below 1 means no limit; for example, -1 collects every file.
			return mParams.MaxNumberOfLogs < 1 || allLogs.Count <= mParams.MaxNumberOfLogs;
		}

		private void TakeMaxNumberOfLogs(List<string> allLogs)
		{
			// Keeps the alphabetically first file, then fills the remaining slots with the most
			// recently written files. For example, with a limit of 2 and files a, b, c where c is
			// newest, a is taken first, then c.
			mLogFilePaths.AddRange(allLogs.OrderBy(x => x).Take(1));

			var logsToCheck = allLogs.OrderByDescending(l => File.GetLastWriteTime(l));
			// when `1`, try taking second file, because the first is already added. 
			foreach (string log in logsToCheck) {
				if (mLogFilePaths.Count == mParams.MaxNumberOfLogs) {
					break;
				}
				if (!mLogFilePaths.Contains(log)) {
					mLogFilePaths.Add(log);
				}
			}
		}

		private bool TryCreateTempDirectory()
		{
			bool result = false;
			try {
				mCurrentUserTempDirPath = Path.GetTempPath();
				do {
					// Random names are retried until one does not exist yet, so a leftover
					// directory is never reused.
					mTempDir = Path.Combine(mCurrentUserTempDirPath, Path.GetRandomFileName());
				} while (Directory.Exists(mTempDir)); // if exists, try next name
				Directory.CreateDirectory(mTempDir);
				result = true;
			} catch (Exception) {
				result = false;
			}
			return result;
		}

		private CollectLogsResult CopyLogsToTempDir()
		{
			var logCopyResults = new List<CollectLogResult>();
			for (int i = 0; i < mLogFilePaths.Count; i++) {
				CollectLogResult result = CopyLogToTempDir(mLogFilePaths[i]);
				logCopyResults.Add(result);
			}

			// In archive mode the per-file results are discarded and replaced by a single result
			// for the zip, which holds whatever copies succeeded.
			if (mParams.Options == CollectLogsOptions.ArchiveLogs) {
				return CollectLogsResult.Create(ArhiveLogs(), mTempDir);
			}
			return CollectLogsResult.Create(logCopyResults, mTempDir);
		}

		private CollectLogResult CopyLogToTempDir(string logFileFullPath)
		{
			string logFileName = Path.GetFileName(logFileFullPath);
			// Prefixing the parent directory's name keeps same-named files from different folders
			// apart; for example, .../app/log.txt becomes app_log.txt.
			if (mParams.AppendDirectoryNameToLogFileName) {
				string dirName = Path.GetDirectoryName(logFileFullPath);
				string dirNameWithoutPath = Path.GetFileName(dirName);
				logFileName = string.Format("{0}_{1}", dirNameWithoutPath, logFileName);
			}

			string logCopyFilePath = Path.Combine(mTempDir, logFileName);
			logCopyFilePath = GetNextAvailableFilePath(logCopyFilePath);

			if (FileService.CopyFile(logFileFullPath, logCopyFilePath)) {
				return CollectLogResult.Successful(logCopyFilePath);
			} else {
				return CollectLogResult.Failed(logCopyFilePath);
			}
		}

		private string GetNextAvailableFilePath(string destFilePath)
		{
			try {
				string result = destFilePath;
				int i = 1;
				// Each retry appends the counter to the previous candidate, so log.txt is followed
				// by log1.txt, then log12.txt, then log123.txt.
				while (FileService.Exists(result)) {
					string fileName = Path.GetFileName(result);
					string fileDir = Path.GetDirectoryName(result);
					string ext = Path.GetExtension(fileName);
					string fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
					string nextFileName = string.Format("{0}{1}{2}", fileNameWithoutExt, i, ext);
					result = Path.Combine(fileDir, nextFileName);
					i++;
				}
				return result;
			} catch (Exception) {
				return destFilePath;
			}
		}

		private IEnumerable<CollectLogResult> ArhiveLogs()
		{
			try {
				string zipName = string.IsNullOrEmpty(mParams.ArchiveFileName) ? Path.GetRandomFileName() : mParams.ArchiveFileName;
				zipName = zipName.Replace(" ", string.Empty);
				// The zip is written outside mTempDir, the directory being zipped, so it survives
				// that directory's deletion below.
				string logCopyFilePath = Path.Combine(mCurrentUserTempDirPath, string.Format("{0}.zip", zipName));

				try {
					// An archive left from an earlier run is removed first, since
					// ZipFile.CreateFromDirectory throws when the destination exists.
					FileService.DeleteFile(logCopyFilePath);
				} catch (Exception) {
				}

				ZipFile.CreateFromDirectory(mTempDir, logCopyFilePath);
				return new[] { CollectLogResult.Successful(logCopyFilePath) };
			} finally {
				try {
					// The plain copies are deleted whether or not zipping succeeded; only the zip
					// remains for the caller.
					Directory.Delete(mTempDir, recursive: true);
				} catch (Exception) {
				}
			}
		}

	}
}
