/*
 * Load option taken by the item lookups: None, the zero value, or SkipTags.
 */
namespace Connecter.DataAccess
{
    public enum ItemLoadOptions
    {
        None,
        SkipTags
    }
}
