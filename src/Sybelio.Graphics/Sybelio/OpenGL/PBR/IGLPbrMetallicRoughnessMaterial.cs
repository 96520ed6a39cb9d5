/*
 * Metallic-roughness PBR material: adds base colour, metallic, roughness, and combined
 * metallic-roughness maps to the shared material contract, each exposed as a texture and as its
 * slot.
 */
using System;

using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrMetallicRoughnessMaterial : IGLPbrMaterial, IMaterial, IDisposable
    {
        GlTexture2D BaseColor { get; }

        GlTexture2D MetallicMap { get; }

        GlTexture2D RoughnessMap { get; }

        GlTexture2D MetallicRoughness { get; }


        IGLPbrTextureSlot BaseColorMapSlot { get; }

        IGLPbrTextureSlot MetallicMapSlot { get; }

        IGLPbrTextureSlot RoughnessMapSlot { get; }

        IGLPbrTextureSlot MetallicRoughnessMapSlot { get; }
    }
}
