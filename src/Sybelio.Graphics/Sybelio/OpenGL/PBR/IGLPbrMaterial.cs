/*
 * Declares the PBR workflow enum and the material contract shared by both workflows. Maps common
 * to every material (ambient occlusion, normal, opacity, emissive, height) are exposed both as
 * textures and as slots. Any slot can also be reached through a GLPbrTextureSlotType, and a
 * TextureChanged event reports changes to a slot's texture.
 */
using System;
using System.Collections.Generic;

using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public delegate void GLPbrMaterialTextureChangedEventHandler(object sender, GLPbrMaterialTextureChangedEventArgs e);

    public enum GLPbrMaterialType
    {
        None,
        /// <summary>
        /// Supports BaseColor, Metallic, Roughness maps
        /// </summary>
        MetallicRoughness,
        /// <summary>
        /// Supports Diffuse, Specular, Glossiness maps
        /// </summary>
        SpecularGlossiness
    }
    
    public interface IGLPbrMaterial : IMaterial, IDisposable
    {
        GLPbrMaterialType Type { get; }

        IEnumerable<IGLPbrTextureSlot> TextureSlots { get; }

        GlTexture2D AoMap { get; }

        GlTexture2D NormalMap { get; }

        GlTexture2D OpacityMap { get; }

        GlTexture2D EmissiveMap { get; }

        GlTexture2D HeightMap { get; }


        IGLPbrTextureSlot AoMapSlot { get; }

        IGLPbrTextureSlot NormalMapSlot { get; }

        IGLPbrTextureSlot OpacityMapSlot { get; }

        IGLPbrTextureSlot EmissiveMapSlot { get; }

        IGLPbrTextureSlot HeightMapSlot { get; }



        /// <summary>
        /// Lets callers check whether a slot type applies to this material before reading it or
        /// filling it; the workflow-specific interfaces add the extra maps each workflow supports.
        /// </summary>
        bool SupportsTextureSlot(GLPbrTextureSlotType slotType);

        IGLPbrTextureSlot GetTextureSlot(GLPbrTextureSlotType slotType);

        GlTexture2D GetTexture(GLPbrTextureSlotType slotType);

        /// <summary>
        /// Returns a bool instead of being void, so callers can find out whether the texture was
        /// placed.
        /// </summary>
        bool FillTextureSlot(GLPbrTextureSlotType slotType, GlTexture2D texture);


        event GLPbrMaterialTextureChangedEventHandler TextureChanged;
    }
}
