/*
 * Lists the states a path thumbnail can be in: none, loading, loaded, fallback or failed.
 */
namespace Connecter.ViewModels
{
    public enum ConnecterPathThumbnailStatus
    {
        None,
        Loading,
        Image,
        Folder,
        MultipleItems,
        DefaultIcon,
        Failed
    }
}
