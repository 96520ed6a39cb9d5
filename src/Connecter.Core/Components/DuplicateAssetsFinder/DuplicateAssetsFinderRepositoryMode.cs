/*
 * Searches either all folders or only the selected one for duplicates.
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
    public enum DuplicateAssetsFinderRepositoryMode
    {
        AllFolders,
        SelectedFolder
    }
}
