namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Limits a Render call to all content, only opaque content or only transparent content.
    /// </summary>
    internal enum SceneRenderOptions
    {
        None,
        OpaqueOnly,
        TransparentOnly
    }
}
