/*
 * Implements IImageFilesToItemMatchStrategy with members that do nothing: each query returns its
 * type's default, so every include and match check answers false, and MatchForItemStarted has no
 * effect.
 */
namespace Connecter.Components.AutoAssignPreviews {
    class IImageFilesToItemMatchStrategyContracts : IImageFilesToItemMatchStrategy
    {
        public ImagesEnumerationOptions ImagesEnumerationOptions
        {
            // Returns the type's default value, not any configured options.
            get { return default(ImagesEnumerationOptions); }
        }

        public bool IsImageFileMatchedToItem(Model.BusinessObjects.IBaseItem item, IO.FilePath imageFilePath)
        {
            return default(bool);
        }

        public void MatchForItemStarted(Model.BusinessObjects.IBaseItem item)
        {
        }

        public bool ShouldIncludeFile(IO.FilePath filePath)
        {
            return default(bool);
        }

        public bool ShouldIncludeFolder(IO.DirectoryPath directoryPath)
        {
            return default(bool);
        }
    }
}
