using System;

using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    /// <summary>
    /// Raised by a single slot when it is filled or cleared.
    /// </summary>
    public delegate void GLPbrTextureSlotTextureChangedEventHandler(object sender, GLPbrTextureSlotTextureChangedEventArgs e);

    /// <summary>
    /// Combined types such as MetallicRoughness pack two maps into one texture.
    /// </summary>
    public enum GLPbrTextureSlotType
    {
        Unknown,
        Diffuse,
        BaseColor,
        Specular,
        Normal,
        Height,        // also known as parallax, used to induce depth in the surface of a model
        Opacity,
        Glossiness,    // Glossiness (PBR Metallic and Roughness Model) / Shininess (PBR Specular and Glossiness Model) - More realistic shininess that doesn't entirely replicate the effect a specular map but alternatively works with the metallic/specular maps + base colour/diffuse to build up an image.
        Roughness,
        Metallic,
        AmbientOcclusion,
        Emissive,
        MetallicRoughness,
        SpecularGlossiness
    }

    public interface IGLPbrTextureSlot
    {
        /// <summary>
        /// IsNotEmpty is always the negation of IsEmpty.
        /// </summary>
        bool IsEmpty { get; }

        bool IsNotEmpty { get; }

        /// <summary>
        /// When true, Clear, Fill and disposal release the current texture.
        /// </summary>
        bool OwnsTexture { get; set; }

        GlTexture2D Texture { get; }

        GLPbrTextureSlotType Type { get; }

        ParameterSet AdditionalParameters { get; }

        void Clear();

        void Fill(GlTexture2D texture);

        event GLPbrTextureSlotTextureChangedEventHandler TextureChanged;
    }
}
