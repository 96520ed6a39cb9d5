namespace Connecter
{
    public enum GroupCollapseOptions
    {
        NotCollapsable,
        CollapsedByDefault,
        ExpandedByDefault,
        // The names the groups' builders and views use for the same options (an undefined group
        // cannot be collapsed).
        NotCollapsible = NotCollapsable,
        None = NotCollapsable,
        Undefined = NotCollapsable,
        Collapsed = CollapsedByDefault,
        Expanded = ExpandedByDefault,
        CollapsibleByDefault = ExpandedByDefault
    }
}
