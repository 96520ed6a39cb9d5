using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    /// <summary>
    /// Decides which image files belong to an item. MatchForItemStarted announces each new item
    /// before the IsImageFileMatchedToItem calls for it.
    /// </summary>
    internal interface IImageFilesToItemMatchStrategy
    {
        ImagesEnumerationOptions ImagesEnumerationOptions { get; }

        bool ShouldIncludeFile(FilePath filePath);

        bool ShouldIncludeFolder(DirectoryPath directoryPath);

        /// <summary>
        /// Notifies the strategy object about new match for item procedure
        /// being started.
        /// </summary>
        /// <param name="item">The item for which we are matching previews.</param>
        void MatchForItemStarted(IBaseItem item);

        /// <summary>
        /// Determines if the specified image representove the preview for the current item.
        /// </summary>
        /// <param name="imageFilePath">Full file path to the image file.</param>
        /// <returns><c>true</c> if the image is a match for the item.</returns>
        bool IsImageFileMatchedToItem(IBaseItem item, FilePath imageFilePath);
    }
}
