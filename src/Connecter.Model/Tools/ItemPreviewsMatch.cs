/*
 * Gathers image paths matched to one item, leaving out any path the item already uses as a custom
 * image preview. The constructor builds the lookup of existing custom preview paths once.
 * AddMatchedImage checks each candidate against that lookup, and a second set removes duplicates
 * and backs both MatchedImagesFullPaths and HasMatches.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Tools;

namespace Connecter.Model.Tools
{
    class ItemPreviewsMatch : IItemsPreviewsMatch
    {
        #region API

        public IBaseItem Item { get; private set; }

        public IEnumerable<FilePath> MatchedImagesFullPaths
        {
            get { return mMatchedImagesFilePaths; }
        }

        public bool HasMatches
        {
            get { return mMatchedImagesFilePaths.Count > 0; }
        }

        public ItemPreviewsMatch(IBaseItem item)
        {
            Item = item;

            mPreviewsLookup = new HashSet<FilePath>();
            mMatchedImagesFilePaths = new HashSet<FilePath>();

            // The cast throws if the item does not implement IContainsPreviews, and only
            // ICustomImagePreview entries add paths to the lookup.
            var itemWithPreviews = (IContainsPreviews)Item;
            foreach (var preview in itemWithPreviews.GetImagePreviews())
            {
                var customPreview = preview as ICustomImagePreview;
                if (customPreview != null)
                {
                    mPreviewsLookup.Add(customPreview.FilePath);
                }
            }
        }

        /// <summary>
        /// Returns true only for a path that is neither an existing custom preview nor already
        /// matched, so adding the same path twice returns false the second time.
        /// </summary>
        public bool AddMatchedImage(FilePath imagePath)
        {
            if (mPreviewsLookup.Contains(imagePath))
            {
                return false;
            }
            return mMatchedImagesFilePaths.Add(imagePath);
        }
        #endregion API 

 
        #region Attributes

        readonly HashSet<FilePath> mPreviewsLookup;
        readonly HashSet<FilePath> mMatchedImagesFilePaths;
        #endregion Attributes
    }
}
