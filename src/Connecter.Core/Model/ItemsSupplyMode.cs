namespace Connecter.Model
{
    /// <summary>
    /// [Important] Values in these enums are stored in UserSettings db
    /// If values in these enums are changed they must be converted on upgrade of the program
    /// </summary>
    public enum ItemsSupplyMode
    {
        /// <summary>
        /// Stored in user settings, so numbers must stay fixed; IsolatedView, StackView and
        /// ReferencesView are views, not searches.
        /// </summary>
        Normal = 0,
        SearchInAllFolders = 1,
        SearchInSelectedFolder = 2,
        SearchInAllTags = 3,
        SearchInSelectedTags = 4,
        IsolatedView = 5,
        StackView = 6,
        ReferencesView = 7,
        // Selected tags, items in all of them (SearchInSelectedTags is in any of them).
        InSelectedTagsIntersection = 8,
        // The items of the selected web product.
        Product = 9
    }
}
