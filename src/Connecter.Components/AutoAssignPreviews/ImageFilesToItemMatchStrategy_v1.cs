/*
 * Decides, from match settings read on each call, which files and folders are scanned and whether
 * an image file becomes a preview of a given item. The file and folder checks follow one rule: an
 * empty include pattern admits everything, and a non-empty exclude pattern that matches rejects
 * the path anyway. Image matching tests the image path together with the item's own file path,
 * checking exclusion before inclusion.
 */
using Connecter.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    class ImageFilesToItemMatchStrategy_v1 : IImageFilesToItemMatchStrategy
    {
        /// <summary>
        /// Pattern properties are read from this object on every call rather than copied in the
        /// constructor.
        /// </summary>
        private readonly IItemPreviewsMatchSettings mMatchSettings;

        public ImagesEnumerationOptions ImagesEnumerationOptions
        {
            get
            {
                switch (mMatchSettings.DirectoryMode)
                {
                    // (Both and All, which looked one folder level deeper, are no longer modes of
                    // ItemPreviewMatchDirectoryMode: every mode now keeps to the folder it reads.)
                    // case ItemPreviewMatchDirectoryMode.Both:
                    // case ItemPreviewMatchDirectoryMode.All: return ImagesEnumerationOptions.OneLevel;
                    default: return ImagesEnumerationOptions.CurrentLevelOnly;
                }
            }
        }

        public ImageFilesToItemMatchStrategy_v1(IItemPreviewsMatchSettings matchSettings)
        {
            mMatchSettings = matchSettings;
        }

        public bool ShouldIncludeFile(FilePath filePath)
        {
            var itemsMatchPattern = mMatchSettings.ItemsMatchPattern;
            var itemsExcludePattern = mMatchSettings.ItemsExcludePattern;

            // Example: with an empty include pattern and an exclude pattern that matches the path,
            // this is true, the exclude check is true, and the result is false.
            bool matchPatternCheck = itemsMatchPattern.IsEmpty || itemsMatchPattern.IsMatch(filePath);
            bool excludePatternCheck = !itemsExcludePattern.IsEmpty && itemsExcludePattern.IsMatch(filePath);

            return matchPatternCheck && !excludePatternCheck;
        }

        public bool ShouldIncludeFolder(DirectoryPath directoryPath)
        {
            var foldersMatchPattern = mMatchSettings.FoldersMatchPattern;
            var foldersExcludePattern = mMatchSettings.FoldersExcludePattern;

            bool matchPatternCheck = foldersMatchPattern.IsEmpty || foldersMatchPattern.IsMatch(directoryPath);
            bool excludePatternCheck = !foldersExcludePattern.IsEmpty && foldersExcludePattern.IsMatch(directoryPath);

            return matchPatternCheck && !excludePatternCheck;
        }

        /// <summary>
        /// No per-item state is prepared here, so this hook does nothing.
        /// </summary>
        public void MatchForItemStarted(Connecter.Model.BusinessObjects.IBaseItem item)
        {
        }

        public bool IsImageFileMatchedToItem(Connecter.Model.BusinessObjects.IBaseItem item, FilePath imageFilePath)
        {
            var imageFilesMatchPattern = mMatchSettings.ImageFilesMatchPattern;
            var imageFilesExcludePattern = mMatchSettings.ImageFilesExcludePattern;

            FilePath itemFilePath = item.FilePath;

            // Exclusion goes first, so an image matching both patterns is rejected.
            bool excludePatternCheck = !imageFilesExcludePattern.IsEmpty && imageFilesExcludePattern.IsMatch(imageFilePath, itemFilePath);
            if (excludePatternCheck)
                return false;

            // The item's file path is the second argument to both patterns.
            return imageFilesMatchPattern.IsEmpty || imageFilesMatchPattern.IsMatch(imageFilePath, itemFilePath);
        }
    }
}
