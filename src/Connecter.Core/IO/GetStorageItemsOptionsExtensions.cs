/*
 * Reads single flags from a GetStorageItemsOptions value; each method uses Enum.HasFlag, so it
 * returns true whenever its flag is set, whatever other flags are combined with it.
 */
namespace Connecter.IO
{
    public static class GetStorageItemsOptionsExtensions
    {
        public static bool IncludeDeletedItems(this GetStorageItemsOptions options)
        {
            return options.HasFlag(GetStorageItemsOptions.IncludeDeletedItems);
        }

        public static bool IncludeSubfolders(this GetStorageItemsOptions options)
        {
            return options.HasFlag(GetStorageItemsOptions.IncludeSubfolders);
        }

        public static bool GetFilesOnly(this GetStorageItemsOptions options)
        {
            return options.HasFlag(GetStorageItemsOptions.GetFilesOnly);
        }
    }
}
