/*
 * Holds the state of a point light as plain settable values: an attenuation factor, a diffuse
 * color and a position. The class computes nothing itself.
 */
using OpenTK;
using OpenTK.Graphics;

namespace Sybelio.OpenGL.PBR
{
    /// <summary>
    /// Represents a Point Light.
    /// </summary>
    public class GLPbrLight : IGLPbrLight
    {
        #region IGLPbrLight implementation

        public float Attenuation { get; set; }

        public Color4 DiffuseColor { get; set; }

        public Vector3 Position { get; set; }

        #endregion
    }
}
