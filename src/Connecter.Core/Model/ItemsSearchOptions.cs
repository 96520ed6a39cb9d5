namespace Connecter.Model
{
    /// <summary>
    /// Options of an items search: whether the keywords stored in image files are searched too.
    /// </summary>
    public class ItemsSearchOptions
    {
        public bool SearchInImageFilesKeywords { get; private set; }

        public ItemsSearchOptions()
        {
        }

        public ItemsSearchOptions(bool searchInImageFilesKeywords)
        {
            SearchInImageFilesKeywords = searchInImageFilesKeywords;
        }
    }
}
