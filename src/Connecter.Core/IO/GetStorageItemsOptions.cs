namespace Connecter.IO
{
    /// <summary>
    /// Flags; for example, IncludeSubfolders | GetFilesOnly is 6.
    /// </summary>
    public enum GetStorageItemsOptions
    {
        None = 0,
        IncludeDeletedItems = 1,
        IncludeSubfolders = 2,
        GetFilesOnly = 4
    }
}
