namespace Connecter.Interactivity
{
    /// <summary>
    /// Whether drag-over events that a drag-drop behavior sees go on to outer elements: Default
    /// marks them handled for data the behavior accepts, the others always or never let them on.
    /// </summary>
    public enum DropEventsPropagationMode
    {
        Default,
        AlwaysPropagate,
        NeverPropagate
    }
}
