/*
 * Tracks which image files are matched to an item as new previews, and starts preview-matching
 * runs over directories. ItemPreviewsMatch takes a snapshot of an item's existing custom image
 * preview paths. It then accepts only image paths that are neither in that snapshot nor already
 * matched. ItemsPreviewsMatcher holds injected services and, on each call, builds an
 * ItemPreviewsMatchAction from them plus the given directories, settings and progress. It returns
 * that action's ExecuteAsync task; the two entry points differ only in the match strategy they
 * pass.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Components.FilenameAnalizer;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    internal class ItemPreviewsMatch : IItemsPreviewsMatch
    {
        /// <summary>
        /// Filled only in the constructor, so previews added to the item later are not seen by
        /// AddMatchedImage.
        /// </summary>
        private readonly HashSet<FilePath> mPreviewsLookup;
        private readonly HashSet<FilePath> mMatchedImagesFilePaths;

        public IBaseItem Item { get; private set; }

        public IEnumerable<FilePath> MatchedImagesFullPaths { get { return mMatchedImagesFilePaths; } }

        public bool HasMatches
        {
            get
            {
                return mMatchedImagesFilePaths.Count > 0;
            }
        }

        public ItemPreviewsMatch(IBaseItem item)
        {
            Item = item;
            mPreviewsLookup = new HashSet<FilePath>();
            mMatchedImagesFilePaths = new HashSet<FilePath>();

            // Only ICustomImagePreview entries are recorded; an image attached through any other
            // preview kind can still be matched.
            foreach (var preview in Item.GetImagePreviews())
            {
                var customImagePreview = preview as ICustomImagePreview;
                if (customImagePreview != null)
                {
                    mPreviewsLookup.Add(customImagePreview.FilePath);
                }
            }
        }

        /// <summary>
        /// Returns false both for an existing custom preview and for a path already matched,
        /// because HashSet.Add rejects duplicates; only a new path returns true and makes
        /// HasMatches true.
        /// </summary>
        public bool AddMatchedImage(FilePath imagePath)
        {
            if (mPreviewsLookup.Contains(imagePath))
            {
                // Image is already a preview of this item!
                // Don't add it...
                return false;
            }

            return mMatchedImagesFilePaths.Add(imagePath);
        }
    }

    /// <summary>
    /// Shared creation policy means one instance per container; every field is readonly and each
    /// call builds its own action, so concurrent runs share no per-run state here.
    /// </summary>
    [Export(typeof(IItemPreviewsMatcher))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsPreviewsMatcher : IItemPreviewsMatcher
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IFilenameAnalizer mFilenameAnalizer;
        private readonly IItemPreviewsManager mItemPreviewsManager;

        [ImportingConstructor]
        public ItemsPreviewsMatcher(
            IFileSystem fileSystem,
            IItemsManager itemsManager,
            IItemTypeSystem itemTypeSystem,
            IItemPreviewsManager previewsManager,
            IFilenameAnalizer filenameAnalizer)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mItemTypeSystem = itemTypeSystem;
            mItemPreviewsManager = previewsManager;
            mFilenameAnalizer = filenameAnalizer;
        }

        public Task MatchPreviewsAsync(
            IEnumerable<DirectoryPath> directories,
            IItemPreviewsMatchSettings settings,
            IPreviewsMatchProgress progress)
        {
            var action = new ItemPreviewsMatchAction(
                mFileSystem,
                mItemTypeSystem,
                settings,
                mItemPreviewsManager,
                mItemsManager,
                new ImageFilesToItemMatchStrategy_v1(settings),
                directories,
                progress);

            return action.ExecuteAsync();
        }

        public Task MatchPreviewsAsync_v2(
            IEnumerable<DirectoryPath> directories,
            IItemPreviewsMatchSettings_v2 settings,
            IPreviewsMatchProgress progress)
        {
            // Unlike the first overload, the v2 strategy also gets the filename analyzer.
            var action = new ItemPreviewsMatchAction(
                mFileSystem,
                mItemTypeSystem,
                settings,
                mItemPreviewsManager,
                mItemsManager,
                new ImageFilesToItemMatchStrategy_v2(mFilenameAnalizer, settings),
                directories,
                progress);

            return action.ExecuteAsync();
        }
    }
}
