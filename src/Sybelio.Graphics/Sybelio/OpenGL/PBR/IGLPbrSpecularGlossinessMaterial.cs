/*
 * Specular-glossiness PBR material: adds diffuse, specular, glossiness, and combined
 * specular-glossiness maps to the shared material contract, each exposed as a texture and as its
 * slot.
 */
using System;

using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public interface IGLPbrSpecularGlossinessMaterial : IGLPbrMaterial, IMaterial, IDisposable
    {
        GlTexture2D Diffuse { get; }

        GlTexture2D SpecularMap { get; }

        GlTexture2D GlossinessMap { get; }

        GlTexture2D SpecularGlossiness { get; }


        IGLPbrTextureSlot DiffuseMapSlot { get; }

        IGLPbrTextureSlot SpecularMapSlot { get; }

        IGLPbrTextureSlot GlossinessMapSlot { get; }

        IGLPbrTextureSlot SpecularGlossinessMapSlot { get; }
    }
}
