namespace Connecter
{
    /// <summary>
    /// Stored under the TagsSortMode settings key, so reordering values changes how saved choices
    /// are read.
    /// </summary>
    public enum TagsSortMode
    {
        ByNameAscending,
        ByNameDescending,
        ByOrderingPriority
    }
}
