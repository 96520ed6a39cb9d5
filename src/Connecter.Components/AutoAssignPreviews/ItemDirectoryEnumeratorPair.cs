namespace Connecter.Components.AutoAssignPreviews
{
    #region -   Using   -

    using Connecter.Model.BusinessObjects;

    #endregion

    /// <summary>
    /// Provides an aggregator class for an <see cref="BaseItem"/> and 
    /// <see cref="MatchPreviewsDirectoryEnumerator"/>.
    /// </summary>
    /// <remarks>
    /// This class is used to group items and their directories together during previews
    /// enumerations for efficient access of the directory enumerations during the matching
    /// process.
    /// </remarks>
    internal class ItemDirectoryEnumeratorPair 
    {
        #region -   Properties   -

        /// <summary>
        /// Gets the <see cref="BaseItem"/> in this pair.
        /// </summary>
        /// <remarks>
        /// This is the item that has been found
        /// for the <see cref="MatchPreviewsDirectoryEnumerator"/> defined in the 
        /// <see cref="ItemDirectoryEnumeratorPair.ItemDirectoryEnumerator"/> 
        /// property. If no matched items are found for the directory
        /// this property may be set to <see langword="null"/>.
        /// </remarks>
        public IBaseItem Item { get; private set; }

        /// <summary>
        /// Gets the directory enumerator for the directory in which the 
        /// <see cref="ItemDirectoryEnumeratorPair.Item"/> resides.
        /// </summary>
        /// <remarks>
        /// This items can be set to <see langword="null"/> which indicates that no
        /// writable directory could be found for the item and thus it can't be
        /// processed - this property would default to null when no enumeration
        /// 'close to the item' is performed which matches the necessary criteria,
        /// such as there is no item in the directory or some other setting is not
        /// configured.
        /// </remarks>
        public MatchPreviewsDirectoryEnumerator ItemDirectoryEnumerator { get; private set; }

        #endregion

        #region -   Constructor   -

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemDirectoryEnumeratorPair"/> class.
        /// </summary>
        /// <param name="item">The <see cref="BaseItem"/> to hold in this pair.</param>
        /// <param name="directoryEnumerator">The directory enumerator to hold in this pair in which the <paramref name="item"/> resides.</param>
        public ItemDirectoryEnumeratorPair(IBaseItem item, MatchPreviewsDirectoryEnumerator directoryEnumerator)
        {
            this.Item = item;
            // Both values are stored as given, and either may be null; callers have to check
            // before they use them.
            this.ItemDirectoryEnumerator = directoryEnumerator;
        }

        #endregion
    }
}
