using System;

using OpenTK.Graphics.OpenGL;

namespace Sybelio.OpenGL
{
    /// <summary>
    /// Classic (non-PBR) texture roles. None and Unknown are distinct values: no slot at all versus
    /// an unrecognised role.
    /// </summary>
    public enum GLMaterialTextureSlotType
    {
        None,
        Unknown,
        Diffuse,
        Specular,
        Ambient,
        Emissive,
        Height,        // also known as parallax, used to induce depth in the surface of a model
        Normal,
        Shininess,
        Opacity,
        Displacement,
        Lightmap,
        Reflection,
        /// <summary>
        /// Named Bump but holds the model's alpha data.
        /// </summary>
        Bump,          // = Alpha for .X model
        /// <summary>
        /// Black, 0.0, is the lowest point and white, 1.0, the highest.
        /// </summary>
        Depth,         // a height field of values, typically in grey scale where 0.0 = black = lowest part of model and 1.0 = white = highest part of model
        /// <summary>
        /// Covers both glossiness and specular-model shininess, so its meaning depends on the PBR
        /// workflow in use.
        /// </summary>
        Glossiness,    // Glossiness (PBR Metallic and Roughness Model) / Shininess (PBR Specular and Glossiness Model) - More realistic shininess that doesn't entirely replicate the effect a specular map but alternatively works with the metallic/specular maps + base colour/diffuse to build up an image.
        Roughness,
    }

    public interface IGLMaterialTextureSlot
    {
        GlTexture2D Texture { get; }

        GLMaterialTextureSlotType Type { get; }
    }
}
