/*
 * Maps ShadingMode to the preview library's RenderMode: Wireframe becomes Wireframe and Untextured
 * becomes Shaded. Every mode that the switch does not name falls through to Textured.
 */
using Connecter.Services;
using FilePreviewGeneratorLibrary;

namespace Connecter.Model
{
    static class PreviewGenerationExtensions
    {
        public static RenderMode ToRenderMode(this ShadingMode mode)
        {
            switch(mode)
            {
                case ShadingMode.Wireframe:
                    return RenderMode.Wireframe;
                case ShadingMode.Untextured:
                    return RenderMode.Shaded;
                default:
                    return RenderMode.Textured;
            }
        }
    }
}
