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
        // The names the drag-drop behaviors and drop actions use for the same places.
        Before = AboveItem,
        After = BelowItem,
        Inside = IntoItem,
        AsChild = IntoItem,
        AtTarget = IntoItem,
    }
}
