namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// Rendering mode of the scene.
    /// </summary>
    public enum RenderMode
    {
        /// <summary>
        /// Render each mesh or polygon in wireframe mode.
        /// </summary>
        Wireframe,

        /// <summary>
        /// Render each polygon using it's normal for light calculation (flat shading).
        /// </summary>
        Flat,

        /// <summary>
        /// Renders each vertex using it's normal for light calculation (smooth shading).
        /// </summary>
        Smooth
    }
}
