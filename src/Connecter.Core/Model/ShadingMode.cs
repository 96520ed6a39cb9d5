/*
 * Shading styles for rendering, numbered explicitly from 0 to 2.
 */
namespace Connecter.Model
{
    public enum ShadingMode { Smooth = 0, Flat = 1, Wireframe = 2 };
}
