namespace Connecter.Controls
{
    /// <summary>
    /// How an <see cref="AdornedContentControl"/> shows its adorner.
    /// </summary>
    public enum ShowBehavior
    {
        Show,
        FadeIn
    }
}
