/*
 * Passes a file or directory rename on to every feedback context that refers to it. The provider
 * finds the affected contexts, and each context rewrites its own paths from the old value to the
 * new one.
 */
using Connecter.IO;

namespace Connecter.Components.Feedback
{
    public static class IItemFeedbackContextsDataProviderExtensions
    {
        public static void UpdateContextsFilePaths(this IItemFeedbackContextsDataProvider provider, FilePath filePath, FilePath newFilePath)
        {
            var contextsToUpdate = provider.GetContextContainingFilePath(filePath);

            foreach (var context in contextsToUpdate) {
                context.UpdateFilePaths(filePath, newFilePath);
            }
        }

        /// <summary>
        /// Unlike the file case, contexts are selected by having elements under the directory, and
        /// each one gets UpdateExternalImageDirectoryPath with the old and new directory.
        /// </summary>
        public static void UpdateContextsDirectoryPaths(this IItemFeedbackContextsDataProvider provider, DirectoryPath directoryPath, DirectoryPath newDirectoryPath)
        {
            var ContextToUpdate = provider.GetContextWithElementsFromDirectory(directoryPath);

            foreach (var context in ContextToUpdate) {
                context.UpdateExternalImageDirectoryPath(directoryPath, newDirectoryPath);
            }
        }
    }
}
