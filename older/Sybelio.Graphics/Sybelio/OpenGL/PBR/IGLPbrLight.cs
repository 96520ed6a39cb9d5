/*
 * Point light data for PBR: position, diffuse colour and attenuation.
 */
using OpenTK;
using OpenTK.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrLight
    {
        float Attenuation { get; }
        Color4 DiffuseColor { get; }
        Vector3 Position { get; }
    }
}
