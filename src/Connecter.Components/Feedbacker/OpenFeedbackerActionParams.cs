/*
 * Immutable inputs for one action: the feedback type written to the data file, and the directory
 * that receives that file and is passed to the application.
 */
using Connecter.IO;

namespace Connecter.Components.Feedbacker
{
	internal class OpenFeedbackerActionParams
	{
		public FeedbackType FeedbackType { get; private set; }
		public DirectoryPath DataDirectoryPath { get; private set; }

		public OpenFeedbackerActionParams(FeedbackType feedbackType, DirectoryPath dataDirectoryPath)
		{
			DataDirectoryPath = dataDirectoryPath;
			FeedbackType = feedbackType;
		}
	}
}
