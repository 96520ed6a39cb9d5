/*
 * Tag sort order: by name ascending or descending, or by ordering priority.
 */
namespace Connecter
{
    public enum TagsSortMode
    {
        ByNameAscending,

        ByNameDescending,

        ByOrderingPriority
    }
}
