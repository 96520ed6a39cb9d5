using OpenTK.Graphics;

namespace FilePreviewGeneratorLibrary
{
    /// <summary>
    /// What one RenderFrame call draws with: camera, light, render mode, colours, and whether the
    /// model must be rebuilt first.
    /// </summary>
    public class PreviewGenerationContext
    {
        public ICamera ActiveCamera { get; set; }

        public ILight ActiveLight { get; set; }

        public RenderMode RenderMode { get; set; } = RenderMode.Smooth;

        public RendererFlagsInvalidate RendererInvalidateFlags { get; set; }

        public Color4 WireframeColor { get; set; } = Color4.Black;

        public Color4 BackgroundColor { get; set; } = Color4.White;
    }
}
