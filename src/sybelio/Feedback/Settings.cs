/*
 * Holds the fixed texts, limits, file names and feedback service address used across the feedback
 * code; only FeedbackServiceUrl is assigned at run time.
 */
using sybelio.Feedback.Services;

namespace sybelio.Feedback
{
	internal static class Settings
	{
		public static readonly string PrivacyPolicyURL = "https://docs.example/connecter-problem-reporter-privacy-policy";
		public static readonly string CollectingInfoURL = "https://docs.example/connecter-problem-reporter-data-collecting-and-sharing";
		public static readonly string FeedbackHeadlineText = "We are sorry you're experiencing issues with Connecter.";
		public static readonly string FeedbackHeadlineNoteText = "Please send us this report to help fix the problem and improve Connecter.";
		public static readonly string CrashHeadlineText = "Connecter has unexpectedly quit :(";
		public static readonly string CrashHeadlineNoteText = "An error report has been generated. Please send us this report to help fix the problem and improve Connecter.";

		/// <summary>
		/// Applies to the main logs directory: at most this many files, chosen by LogsCollector's
		/// rule of first-by-name plus newest.
		/// </summary>
		public const int MaxConnecterLogsToCollect = 2;
		/// <summary>
		/// Any value below 1 disables the limit in LogsCollector.
		/// </summary>
		public const int MaxIntegrationLogsToCollect = -1; //all
		/// <summary>
		/// Integration logs are zipped into one archive before sending.
		/// </summary>
		public const CollectLogsOptions CollectIntegrationLogsOptions = CollectLogsOptions.ArchiveLogs;
		public const string DataFileName = "data.json";
		/// <summary>
		/// A Directory.GetFiles pattern applied to the top level of the logs directory.
		/// </summary>
		public const string ConnectLogFileSearchPattern = "connecter_log_*.tx1";
		/// <summary>
		/// A relative file name; StoredSettingsProvider combines it with a directory.
		/// </summary>
		public const string StoredSettingsFilePath = "feedbacker_settings.json";
		/// <summary>
		/// The feedback web service that ConnecterAppFeedbackAPI posts the reports to; the feedback
		/// program sets it from its FeedbackServiceUrl setting (ConnecterFeedback.exe.config).
		/// </summary>
		public static string FeedbackServiceUrl;
		public const string CrashReportMailSubject = "Crash report";
		public const string ProblemReportMailSubject = "Problem report";
	}
}
