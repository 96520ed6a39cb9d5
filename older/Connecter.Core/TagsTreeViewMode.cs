/*
 * Tags tree display mode, Normal or Pinned; Normal is the zero default.
 */
namespace Connecter
{
    public enum TagsTreeViewMode
    {
        Normal,

        Pinned
    }
}
