/*
 * Question texts for confirmation prompts. Some embed \n line breaks, and the copy-with-replace
 * pair differ only in wording for several items versus one.
 */
namespace Connecter
{
	public static class QuestionMessages
	{
		public const string HidePreviews = "Hide previews?";

		public const string CopyCataloguedData = "Copy workspace data (previews, description, categories)?";

		public const string CopyWithReplaceCataloguedDataForMultipleItems = "Some files have workspace data (previews, description, categories) assigned.\n\nThe workspace data will also be replaced.";

		public const string CopyWithReplaceCataloguedDataForSingleItem = "This file has workspace data (previews, description, categories) assigned.\n\nThe workspace data will also be replaced.";

		public const string AskForAnalytics = "Help us improve Connecter by sending\nanonymous usage statistics?";
	}
}
