namespace Connecter.Controls
{
    /// <summary>
    /// The states a <see cref="StatesIcon"/> draws an image for.
    /// </summary>
    public enum IconStates
    {
        Normal,
        Hovered,
        Selected,
        Disabled
    }
}
