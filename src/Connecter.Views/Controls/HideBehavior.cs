namespace Connecter.Controls
{
    /// <summary>
    /// How an <see cref="AdornedContentControl"/> hides its adorner.
    /// </summary>
    public enum HideBehavior
    {
        Hide,
        FadeOut
    }
}
