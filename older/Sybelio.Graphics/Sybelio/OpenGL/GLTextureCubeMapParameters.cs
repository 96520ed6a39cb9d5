/*
 * Holds the wrap modes on the S, T and R axes, the filters and the mipmap flag for a cube-map
 * texture. When no arguments are given, it clamps to the edge on every axis, filters linearly and
 * generates no mipmaps. All properties stay settable after construction.
 */
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GLTextureCubeMapParameters
    {

        public TextureWrapMode WrapS { get; set; }
        public TextureWrapMode WrapT { get; set; }
        public TextureWrapMode WrapR { get; set; }
        public TextureMinFilter MinFilter { get; set; }
        public TextureMagFilter MagFilter { get; set; }
        public bool GenerateMipmaps { get; set; }

        public GLTextureCubeMapParameters(
            OpenTK.Graphics.OpenGL.TextureWrapMode wrapS = OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge,
            OpenTK.Graphics.OpenGL.TextureWrapMode wrapT = OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge,
            OpenTK.Graphics.OpenGL.TextureWrapMode wrapR = OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge,
            OpenTK.Graphics.OpenGL.TextureMinFilter minFilter = OpenTK.Graphics.OpenGL.TextureMinFilter.Linear,
            OpenTK.Graphics.OpenGL.TextureMagFilter magFilter = OpenTK.Graphics.OpenGL.TextureMagFilter.Linear,
            bool generateMipmaps = false)
        {
            WrapS = wrapS;
            WrapT = wrapT;
            WrapR = wrapR;
            MinFilter = minFilter;
            MagFilter = magFilter;
            GenerateMipmaps = generateMipmaps;
        }
    }
}
