/*
 * Extension helpers for when a file or directory path changes. They ask the provider for the
 * version feedback contexts that refer to the old path, then rewrite that path in each returned
 * entity in memory; nothing here saves the changed entities.
 */
using System.Collections.Generic;

using Connecter.IO;

namespace Connecter.Components.Feedback
{
	public static class IItemVersionFeedbackContextsDataProviderExtensions
	{
		public static void UpdateContextsFilePaths(this IItemVersionFeedbackContextsDataProvider provider, FilePath filePath, FilePath newFilePath)
		{
			// Only contexts the provider returns for the old path are touched, so an empty result
			// leaves everything unchanged.
			IEnumerable<VersionFeedbackContextEntity> feedbackContexts = provider.GetContextContainingFilePath(filePath);
			foreach (VersionFeedbackContextEntity feedbackContext in feedbackContexts)
			{
				feedbackContext.UpdateFilePaths(filePath, newFilePath);
			}
		}

		public static void UpdateContextsDirectoryPaths(this IItemVersionFeedbackContextsDataProvider provider, DirectoryPath directoryPath, DirectoryPath newDirectoryPath)
		{
			IEnumerable<VersionFeedbackContextEntity> feedbackContexts = provider.GetContextWithElementsFromDirectory(directoryPath);
			foreach (VersionFeedbackContextEntity feedbackContext in feedbackContexts)
			{
				feedbackContext.UpdateExternalImageDirectoryPath(directoryPath, newDirectoryPath);
			}
		}
	}
}
