/*
 * Lists the three choices for copying external files: None, UpdatePaths and StripPaths.
 */
namespace Connecter.ViewModels
{
    public enum CopyExternalFilesOptions
    {
        None,
        UpdatePaths,
        StripPaths
    }
}
