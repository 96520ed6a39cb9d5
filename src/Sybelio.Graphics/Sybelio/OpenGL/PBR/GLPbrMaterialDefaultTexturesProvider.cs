using OpenTK.Graphics;

namespace Sybelio.OpenGL.PBR
{
    /// <summary>
    /// Static helper class containing methods for generating default material textures based on the slot type.
    /// </summary>
    public static class GLPbrMaterialDefaultTexturesProvider
    {
        /// <summary>
        /// Size of the texture to be generated.
        /// </summary>
        public const int DefaultTextureSize = 256;
        #region Texture Colors

        public static readonly Color4 DefaultAlbedoMapTextureColor = Color4.Gray;
        public static readonly Color4 DefaultBaseColorMapTextureColor = Color4.Gray;
        /// <summary>
        /// Black stores 0, so an empty metallic slot gives a value of 0.
        /// </summary>
        public static readonly Color4 DefaultMetallicMapTextureColor = Color4.Black;
        /// <summary>
        /// Black stores 0. If the shader reads this channel as roughness, an empty slot gives the
        /// smoothest surface, which matches the white (fully glossy) glossiness default.
        /// </summary>
        public static readonly Color4 DefaultRoughnessMapTextureColor = Color4.Black;
        public static readonly Color4 DefaultMetallicRoughnessMapTextureColor = Color4.Black;
        public static readonly Color4 DefaultDiffuseMapTextureColor = Color4.Gray;
        /// <summary>
        /// The byte constructor scales each channel by 1/255, so 55 gives about 0.216 in each
        /// colour channel, with alpha 1.
        /// </summary>
        public static readonly Color4 DefaultSpecularMapTextureColor = new Color4(55, 55, 55, 255);
        public static readonly Color4 DefaultGlossinessMapTextureColor = Color4.White;
        /// <summary>
        /// This uses the same value as the specular default above, so the combined
        /// specular-glossiness slot matches the separate specular slot.
        /// </summary>
        public static readonly Color4 DefaultSpecularGlossinessMapTextureColor = new Color4(55, 55, 55, 255);
        /// <summary>
        /// In bytes (128, 128, 255) scales to about (0.502, 0.502, 1.0). With the usual n * 2 - 1
        /// decode, that gives roughly (0, 0, 1), a normal pointing straight out of the surface, so
        /// geometry normals stay unchanged.
        /// </summary>
        public static readonly Color4 DefaultNormalMapTextureColor = new Color4(128, 128, 255, 255);
        public static readonly Color4 DefaultHeightMapTextureColor = Color4.White;
        /// <summary>
        /// White stores 1 in every channel, so sampling an empty ambient occlusion or opacity slot
        /// yields 1, not 0.
        /// </summary>
        public static readonly Color4 DefaultAoMapTextureColor = Color4.White;
        public static readonly Color4 DefaultOpacityMapColor = Color4.White;
        /// <summary>
        /// Black stores 0, so an empty emissive slot adds no colour.
        /// </summary>
        public static readonly Color4 DefaultEmissiveMapColor = Color4.Black;
        #endregion

        #region Default Texture Generation Methods

        /// <summary>
        /// Creates the default albedo texture.
        /// </summary>
        /// <returns>The default albedo map texture.</returns>
        public static GlTexture2D CreateDefaultAlbedoMapTexture()
        {
            // Every Create method calls the factory again and nothing is cached here, so each call
            // produces a separate 256x256 texture of one colour.
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultAlbedoMapTextureColor);
        }

        /// <summary>
        /// Creates the default base color texture.
        /// </summary>
        /// <returns>The default base color map texture.</returns>
        public static GlTexture2D CreateDefaultBaseColorMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultBaseColorMapTextureColor);
        }

        /// <summary>
        /// Creates the default diffuse texture.
        /// </summary>
        /// <returns>The default diffuse map texture.</returns>
        public static GlTexture2D CreateDefaultDiffuseMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultDiffuseMapTextureColor);
        }

        /// <summary>
        /// Creates the default specular texture.
        /// </summary>
        /// <returns>The default specular map texture.</returns>
        public static GlTexture2D CreateDefaultSpecularMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultSpecularMapTextureColor);
        }

        /// <summary>
        /// Creates the default normal map texture.
        /// </summary>
        /// <returns>The default normal map texture.</returns>
        public static GlTexture2D CreateDefaultNormalMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultNormalMapTextureColor);
        }

        /// <summary>
        /// Creates the default emissive map texture.
        /// </summary>
        /// <returns>The default emissive map texture.</returns>
        public static GlTexture2D CreateDefaultEmissiveMapTexutre()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultEmissiveMapColor);
        }

        /// <summary>
        /// Creates the default ambient occlusion map texture.
        /// </summary>
        /// <returns>The default ambient occlusion map texture.</returns>
        public static GlTexture2D CreateDefaultAoMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultAoMapTextureColor);
        }

        /// <summary>
        /// Creates the default opacity map texture.
        /// </summary>
        /// <returns>The default opacity map texture.</returns>
        public static GlTexture2D CreateDefaultOpacityMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultOpacityMapColor);
        }

        /// <summary>
        /// Creates the default height map texture.
        /// </summary>
        /// <returns>The default height map texture.</returns>
        public static GlTexture2D CreateDefaultHeightMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultHeightMapTextureColor);
        }

        /// <summary>
        /// Creates the default metallic map texture.
        /// </summary>
        /// <returns>The default metallic map texture.</returns>
        public static GlTexture2D CreateDefaultMetallicMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultMetallicMapTextureColor);
        }

        /// <summary>
        /// Creates the default roughness map texture.
        /// </summary>
        /// <returns>The default roughness map texture.</returns>
        public static GlTexture2D CreateDefaultRoughnessMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultRoughnessMapTextureColor);
        }

        /// <summary>
        /// Creates the default Glossiness map texture.
        /// </summary>
        /// <returns>The default Glossiness map texture.</returns>
        public static GlTexture2D CreateDefaultGlossinessMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultGlossinessMapTextureColor);
        }

        /// <summary>
        /// Creates the default metallic roughness map texture.
        /// </summary>
        /// <returns>The default metallic roughness map texture.</returns>
        public static GlTexture2D CreateDefaultMetallicRoughnessMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultMetallicRoughnessMapTextureColor);
        }

        /// <summary>
        /// Creates the default specular glossiness map texture.
        /// </summary>
        /// <returns>The default specular glossiness map texture.</returns>
        public static GlTexture2D CreateDefaultSpecularGlossinessMapTexture()
        {
            return GLTexture2DFactory.CreateTextureWithColor(DefaultTextureSize, DefaultSpecularGlossinessMapTextureColor);
        }
        #endregion

        /// <summary>
        /// Gets the default texture.
        /// </summary>
        /// <returns>The default texture.</returns>
        /// <param name="slotType">Slot type.</param>
        public static GlTexture2D GetDefaultTexture(GLPbrTextureSlotType slotType)
        {
            // Each slot type maps to exactly one Create method. Albedo has a colour and a Create
            // method but no case in this switch.
            switch (slotType)
            {
                case GLPbrTextureSlotType.Diffuse:
                    return CreateDefaultDiffuseMapTexture();
                case GLPbrTextureSlotType.Specular:
                    return CreateDefaultSpecularMapTexture();
                case GLPbrTextureSlotType.Glossiness:
                    return CreateDefaultGlossinessMapTexture();
                case GLPbrTextureSlotType.BaseColor:
                    return CreateDefaultBaseColorMapTexture();
                case GLPbrTextureSlotType.Roughness:
                    return CreateDefaultRoughnessMapTexture();
                case GLPbrTextureSlotType.Metallic:
                    return CreateDefaultMetallicMapTexture();
                case GLPbrTextureSlotType.Normal:
                    return CreateDefaultNormalMapTexture();
                case GLPbrTextureSlotType.Opacity:
                    return CreateDefaultOpacityMapTexture();
                case GLPbrTextureSlotType.AmbientOcclusion:
                    return CreateDefaultAoMapTexture();
                case GLPbrTextureSlotType.Height:
                    return CreateDefaultHeightMapTexture();
                case GLPbrTextureSlotType.Emissive:
                    // The method is called by its exact declared name, spelling included.
                    return CreateDefaultEmissiveMapTexutre();
                case GLPbrTextureSlotType.MetallicRoughness:
                    return CreateDefaultMetallicRoughnessMapTexture();
                case GLPbrTextureSlotType.SpecularGlossiness:
                    return CreateDefaultSpecularGlossinessMapTexture();
                // Any value without a case reaches this branch and throws NotSupportedException.
                // That includes an integer cast to the enum or a member added later. Each new slot
                // type therefore needs its own case here.
                default:
                    throw new System.NotSupportedException("Texture type not supported");
            }
        }
    }
}
