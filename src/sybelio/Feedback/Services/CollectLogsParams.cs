/*
 * Describes one log-collection request for LogsCollector. It can only be built through the factory
 * methods, so Mode always matches the fields that are filled in. FromDirectories requests carry
 * directory paths and a search pattern. FromFilePaths requests carry explicit file paths and leave
 * the directory fields null.
 */
using System.Collections.Generic;

namespace sybelio.Feedback.Services
{
	public class CollectLogsParams
	{
		public static CollectLogsParams ForLogsDir(string logDirPath, string fileSearchPattern, int maxNumberOfLogs, CollectLogsOptions options)
		{
			return ForLogsDirs(new string[] { logDirPath }, fileSearchPattern, maxNumberOfLogs, options);
		}

		public static CollectLogsParams ForLogsDirs(IEnumerable<string> logDirPaths, string fileSearchPattern, int maxNumberOfLogs, CollectLogsOptions options)
		{
			return new CollectLogsParams() {
				Mode = CollectLogsMode.FromDirectories,
				FileSearchPattern = fileSearchPattern,
				LogDirPaths = logDirPaths,
				MaxNumberOfLogs = maxNumberOfLogs,
				Options = options
			};
		}

		public static CollectLogsParams ForLogFilePaths(IEnumerable<string> logFilePaths, int maxNumberOfLogs, CollectLogsOptions options)
		{
			return new CollectLogsParams() {
				Mode = CollectLogsMode.FromFilePaths,
				LogFilePaths = logFilePaths,
				MaxNumberOfLogs = maxNumberOfLogs,
				Options = options
			};
		}

		private CollectLogsParams()
		{
		}

		/// <summary>
		/// Values below 1 lift the limit, and LogsCollector then takes every file it finds.
		/// </summary>
		public int MaxNumberOfLogs { get; private set; }
		public IEnumerable<string> LogDirPaths { get; private set; }
		public IEnumerable<string> LogFilePaths { get; private set; }
		public string FileSearchPattern { get; private set; }
		public CollectLogsMode Mode { get; private set; }
		public CollectLogsOptions Options { get; private set; }
		/// <summary>
		/// These stay settable so callers can adjust them after creation; an empty archive name
		/// makes the archive use a random file name.
		/// </summary>
		public string ArchiveFileName { get; set; }
		public bool AppendDirectoryNameToLogFileName { get; set; }
	}
}
