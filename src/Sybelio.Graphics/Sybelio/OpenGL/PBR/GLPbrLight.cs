/*
 * A plain settable holder for a light's position, diffuse color and attenuation.
 */
using OpenTK;
using OpenTK.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrLight : IGLPbrLight
    {
        public float Attenuation { get; set; }
        public Color4 DiffuseColor { get; set; }
        public Vector3 Position { get; set; }
    }
}
