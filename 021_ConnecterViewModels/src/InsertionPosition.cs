namespace Connecter.ViewModels
{
    /// <summary>
    /// Where a dropped item goes relative to the target item.
    /// </summary>
    public enum InsertionPosition
    {
        AboveItem,
        IntoItem,
        BelowItem,
    }
}
