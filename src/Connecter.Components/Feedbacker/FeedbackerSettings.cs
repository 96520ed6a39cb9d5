using Connecter.IO;

namespace Connecter.Components.Feedbacker
{
	internal static class FeedbackerSettings
	{
		/// <summary>
		/// Resolves the component directory that holds the data file and serves as the working
		/// directory.
		/// </summary>
		public const string ComponentName = "Feedbacker";

		/// <summary>
		/// Name of the feedbacker application executable file.
		/// </summary>
		public const string FeedbackerApplicationName = "ConnecterFeedback.exe";
		public static FileName DataFileName = FileName.Create("data.json");
	}
}
