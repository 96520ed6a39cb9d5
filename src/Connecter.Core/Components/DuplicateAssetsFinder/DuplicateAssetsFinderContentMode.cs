/*
 * Whether the duplicate search compares file content or ignores it.
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
    public enum DuplicateAssetsFinderContentMode
    {
        CompareContent,
        IgnoreContent,
    }
}
