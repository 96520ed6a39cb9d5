namespace Connecter.Components.AutoAssignPreviews
{
    #region -   Using   -

    using System;
    using System.Collections.Generic;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using sybelio.IO;

    #endregion

    /// <summary>
    /// Provides an aggregator class for an <see cref="BaseItem"/> and a collection
    /// of image file paths representing matches found for the item.
    /// </summary>
    /// <remarks>
    /// An intance of one of these class types is created and populated for 
    /// every <see cref="BaseItem"/> with the previews matched that have
    /// matches (target previews) found for it.
    /// </remarks>
    internal class ItemPreviewsMatch : IItemsPreviewsMatch
    {
        #region -   Constants, Fields, Properties   -

        // A set of previews to file paths used to ensure matches for
        // the item are not to files which are already used as previews
        private readonly HashSet<FilePath> mPreviewsLookup;

        // A container for matched image file paths
        private readonly HashSet<FilePath> mMatchedImagesFilePaths;

        /// <summary>
        /// Gets the <see cref="BaseItem"/> instance for this matches pair.
        /// </summary>
        public IBaseItem Item { get; private set; }

        /// <summary>
        /// Gets an enumerable collection containing <see cref="FilePath"/>
        /// instances representing the full-paths of all matches found for the
        /// <see cref="ItemPreviewsMatch.Item"/> in this instance.
        /// </summary>
        /// <value>
        /// An enumerable collection containing <see cref="FilePath"/>
        /// instances representing the full-paths of all matches found for the
        /// <see cref="ItemPreviewsMatch.Item"/> in this instance. If no target
        /// previews (matches) exist for this item the enumerable will return an
        /// empty instance.
        /// </value>
        public IEnumerable<FilePath> MatchedImagesFullPaths
        {
            get { return this.mMatchedImagesFilePaths; }
        }

        /// <summary>
        /// Gets a bool value representing whether this instance has any matches
        /// for its <see cref="ItemPreviewsMatch.Item"/>.
        /// </summary>
        /// <value>
        /// The bool value <see langword="true"/> if this instance has any 
        /// matches, otherwise <see langword="false"/>.
        /// </value>
        public bool HasMatches
        {
            get { return this.mMatchedImagesFilePaths.Count > 0; }
        }

        #endregion

        #region -   Constructor   -

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemPreviewsMatch"/> class.
        /// </summary>
        /// <param name="item">The <see cref="BaseItem"/> for which there are previews matches.</param>
        public ItemPreviewsMatch(IBaseItem item)
        {
            this.Item = item;
            this.mPreviewsLookup = new HashSet<FilePath>();
            this.mMatchedImagesFilePaths = new HashSet<FilePath>();

            ICustomImagePreview customImagePreview;

            // Only custom image previews have a file path that can be checked against candidates;
            // other kinds of preview do not affect matching.
            foreach (IImagePreview preview in this.Item.GetImagePreviews())
            {
                customImagePreview = preview as ICustomImagePreview;
                
                if (customImagePreview != null)
                {
                    // The set is filled once, here, so previews added to the item later are not
                    // excluded by AddMatchedImage.
                    this.mPreviewsLookup.Add(customImagePreview.FilePath);
                }
            }
        }

        #endregion

        #region -   Instance Methods   -

        /// <summary>
        /// Adds a target preview match for the <see cref="ItemPreviewsMatch.Item"/> in this instnace.
        /// </summary>
        /// <param name="imagePath">A <see cref="FilePath"/> instance representing the full-path of the target preview match to add.</param>
        /// <returns>A bool value, <see langword="true"/>, if the image path was added, otherwise <see langword="false"/> if the image path is already known 
        /// and linked/refernece by the passed in Item.</returns>
        public bool AddMatchedImage(FilePath imagePath)
        {
            // Don't add a matched preview to an item if that preview is already used by the 
            // current item as preview
            if (this.mPreviewsLookup.Contains(imagePath))
            {
                return false;
            }
            else
            {
                // Returns false for a duplicate match, because both sets use the equality of
                // FilePath.
                return this.mMatchedImagesFilePaths.Add(imagePath);
            }
        }

        #endregion
    }
}
