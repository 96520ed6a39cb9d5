/*
 * Outcome of loading a bitmap source, from success to an unexpected error.
 */
namespace Connecter.Components.DuplicateAssetsFinder
{
    public enum LoadingBitmapSourceStatus
    {
        Success,
        NotLoaded,
        FilePathIsEmpty,
        UnexpectedError
    }
}
