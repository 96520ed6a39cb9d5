namespace Connecter.Controls
{
    /// <summary>
    /// Marks a control that takes keyboard input itself: windows do not dispatch its keys as
    /// shortcuts.
    /// </summary>
    public interface IKeyboardInputTarget
    {
    }
}
