/*
 * Cube map faces, numbered upward one by one from 0x8515 in the listed order.
 */
namespace Sybelio.OpenGL
{
    public enum GLTextureCubeMapFace
    {
        Right = 0x8515,
        Left,
        Top,
        Bottom,
        Back,
        Front
    }
}
