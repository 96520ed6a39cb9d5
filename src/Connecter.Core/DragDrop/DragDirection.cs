namespace Connecter.DragDrop
{
    /// <summary>
    /// None means there is no horizontal movement.
    /// </summary>
    public enum DragDirectionInXAxis
    {
        None,
        LeftToRight,
        RightToLeft
    }

    /// <summary>
    /// None means there is no vertical movement.
    /// </summary>
    public enum DragDirectionInYAxis
    {
        None,
        TopToBottom,
        BottomToTop
    }
}
