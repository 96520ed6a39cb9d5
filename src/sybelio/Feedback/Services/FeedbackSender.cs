/*
 * Gathers logs and sends one feedback report on a background thread. Logs from the logs directory
 * and from the integration are copied to temporary locations, and the successful copies are
 * attached. A message is built from the user input and both collection results, and the report is
 * posted through the feedback API. Copies and temporary directories are removed in a finally
 * block, whether sending succeeded or threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace sybelio.Feedback.Services
{
	internal class FeedbackSender
	{
		private readonly IFeedbackAPI mFeedbackAPI;
		private readonly string mUserMessage;
		private readonly string mUserEmail;
		private readonly string mMailSubject;
		private readonly string mConnecterLogsDir;

		private readonly FeedbackerData mFeedbackerData;
		private readonly IntegrationData mIntegrationData;

		public FeedbackSender(string userMessage, string userEmail, string mailSubject, string connecterLogsDir,
			FeedbackerData feedbackData, IntegrationData integrationData)
		{
			mUserMessage = userMessage;
			mUserEmail = userEmail;
			mMailSubject = mailSubject;
			mConnecterLogsDir = connecterLogsDir;
			mFeedbackerData = feedbackData;
			mIntegrationData = integrationData;
			mFeedbackAPI = new ConnecterAppFeedbackAPI();
		}

		public Task SendAsync()
		{
			// Runs the whole send on a pool thread; any exception, including a rejected response,
			// surfaces through the returned Task.
			return Task.Run(() => SendFeedback());
		}

		private void SendFeedback()
		{
			CollectLogsResult collectConnecterLogsResult = null;
			CollectLogsResult collectIntegrationLogsResult = null;

			try {
				var logFilePaths = new List<string>();
				collectConnecterLogsResult = CollectConnecterLogs();
				collectIntegrationLogsResult = CollectIntegrationLogs();

				// Integration log paths come first in the attachment list, then the other logs;
				// failed copies are left out.
				logFilePaths.AddRange(GetSuccessfullyCopiedLogs(collectIntegrationLogsResult));
				logFilePaths.AddRange(GetSuccessfullyCopiedLogs(collectConnecterLogsResult));

				string feedbackMessage = BuildMessage(collectConnecterLogsResult, collectIntegrationLogsResult);
				SendFeedback(feedbackMessage, logFilePaths);
			} finally {
				// Runs even when collection or sending throws, so temporary copies do not outlive
				// the attempt.
				CleanupCopiedLogs(collectConnecterLogsResult);
				CleanupCopiedLogs(collectIntegrationLogsResult);
			}
		}

		private CollectLogsResult CollectConnecterLogs()
		{
			CollectLogsResult result = null;
			// Takes at most MaxConnecterLogsToCollect files matching the search pattern and copies
			// them without archiving.
			var collectorParams = CollectLogsParams.ForLogsDir(mConnecterLogsDir, Settings.ConnectLogFileSearchPattern,
			Settings.MaxConnecterLogsToCollect, CollectLogsOptions.None);

			var logsCollector = new LogsCollector(collectorParams);
			result = logsCollector.Run();
			return result;
		}

		private CollectLogsResult CollectIntegrationLogs()
		{
			CollectLogsResult result = null;
			// An integration with no listed logs yields an empty successful result rather than a
			// failure.
			if (mIntegrationData != null && mIntegrationData.Integration != null && mIntegrationData.Integration.Logs != null && mIntegrationData.Integration.Logs.Any()) {
				string[] logFilePaths = mIntegrationData.Integration.Logs.Select(i => i.FileFullPath).ToArray();
				var collectorParams = CollectLogsParams.ForLogFilePaths(logFilePaths, Settings.MaxIntegrationLogsToCollect, Settings.CollectIntegrationLogsOptions);
				collectorParams.AppendDirectoryNameToLogFileName = true;
				// Spaces are stripped later, so a display name such as "My Tool" gives an archive
				// named MyToolLogs.zip.
				collectorParams.ArchiveFileName = string.Format("{0}Logs", mIntegrationData.Integration.DisplayName);

				var integrationLogsCollector = new LogsCollector(collectorParams);
				result = integrationLogsCollector.Run();
			} else {
				result = CollectLogsResult.WithoutLogs();
			}
			return result;
		}

		private List<string> GetSuccessfullyCopiedLogs(CollectLogsResult collectLogsResult)
		{
			return collectLogsResult.CollectLogResults.Where(r => r.IsSuccessful).Select(r => r.LogCopyFileFullPath).ToList();
		}

		private string BuildMessage(CollectLogsResult collectConnecterLogsResult, CollectLogsResult collectIntegrationLogsResult)
		{
			var feedbackMessageBuilder = new FeedbackMessageBuilder(mUserMessage, mUserEmail, mFeedbackerData, mIntegrationData, collectConnecterLogsResult, collectIntegrationLogsResult);
			return feedbackMessageBuilder.Build();
		}

		private void SendFeedback(string message, IEnumerable<string> logFilePaths)
		{
			Feedback feedback = BuildFeedback(message, logFilePaths);
			Response response = mFeedbackAPI.Send(feedback);
			// Only an error value of -1 counts as success; any other value throws with the
			// response message.
			if (response.error != -1) {
				throw new Exception(response.message);
			}
		}

		private Feedback BuildFeedback(string message, IEnumerable<string> logFilePaths)
		{
			var feedbackBuilder = new FeedbackBuilder(message, mMailSubject, logFilePaths);
			return feedbackBuilder.Build();
		}

		private void CleanupCopiedLogs(CollectLogsResult collectLogsResult)
		{
			// Deleting the temporary directory removes plain copies. The loop below is still
			// needed for archives, which are written to the user temp directory outside it.
			if (!string.IsNullOrEmpty(collectLogsResult.TempDirPath)) {
				try {
					if (Directory.Exists(collectLogsResult.TempDirPath)) {
						Directory.Delete(collectLogsResult.TempDirPath, recursive: true);
					}
				} catch (Exception) {
				}
			}

			// Failures are ignored so that one undeletable item does not stop the rest of the
			// cleanup.
			foreach (CollectLogResult logCopyResult in collectLogsResult.CollectLogResults) {
				try {
					FileService.DeleteFile(logCopyResult.LogCopyFileFullPath);
				} catch (Exception) {
				}
			}
		}
	}
}
