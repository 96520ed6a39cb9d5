/*
 * Holds the wrap, filter and mipmap options for a cube-map texture as settable properties.
 */
using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    public class GLTextureCubeMapParameters
    {
        public TextureWrapMode WrapS{ get; set; }
        public TextureWrapMode WrapT{ get; set; }
        /// <summary>
        /// R is the third texture coordinate, which cube-map lookups use alongside S and T.
        /// </summary>
        public TextureWrapMode WrapR{ get; set; }
        public TextureMinFilter MinFilter{ get; set; }
        public TextureMagFilter MagFilter{ get; set; }
        public bool GenerateMipmaps{ get; set; }

        /// <summary>
        /// Every argument is optional, so a bare call gives clamp-to-edge on all three axes, linear
        /// filtering both ways and no mipmap generation.
        /// </summary>
        public GLTextureCubeMapParameters(TextureWrapMode wrapS = TextureWrapMode.ClampToEdge, TextureWrapMode wrapT = TextureWrapMode.ClampToEdge, TextureWrapMode wrapR = TextureWrapMode.ClampToEdge, TextureMinFilter minFilter = TextureMinFilter.Linear, TextureMagFilter magFilter = TextureMagFilter.Linear, bool generateMipmaps = false)
        {
            this.WrapS = wrapS;
            this.WrapT = wrapT;
            this.WrapR = wrapR;
            this.MinFilter = minFilter;
            this.MagFilter = magFilter;
            this.GenerateMipmaps = generateMipmaps;
        }
    }
}
