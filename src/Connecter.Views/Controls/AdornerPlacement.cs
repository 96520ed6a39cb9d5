namespace Connecter.Controls
{
    /// <summary>
    /// Where a <see cref="FrameworkElementAdorner"/> sits along one axis of the adorned element:
    /// inside its bounds, or outside them next to it.
    /// </summary>
    public enum AdornerPlacement
    {
        Inside,
        Outside
    }
}
