namespace Connecter
{
    public enum GroupCollapseOptions
    {
        NotCollapsable,
        CollapsedByDefault,
        ExpandedByDefault
    }
}
