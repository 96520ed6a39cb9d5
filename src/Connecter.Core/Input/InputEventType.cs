namespace Connecter.Input
{
    /// <summary>
    /// None is the default (zero) value.
    /// </summary>
    public enum InputEventType { None, KeyDown, KeyUp, MouseDown, MouseUp, MouseMove, MouseWheel }
}
