/*
 * Represents a metallic-roughness PBR material as named texture properties over the generic slot
 * storage of GLPbrMaterialBase. Each getter and private setter only reads or fills the slot of its
 * own type, so the slot list given to the base constructor decides which properties can hold a
 * texture. The constructor that takes textures first runs the ownership-only constructor, which
 * supplies an empty ParameterSet. It then fills the slots one at a time.
 */
using System;
using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR {
    public class GLPbrMetallicRoughnessMaterial : GLPbrMaterialBase, IGLPbrMetallicRoughnessMaterial {
        /// <summary>
        /// Lists the separate Metallic and Roughness slots and also the packed MetallicRoughness
        /// slot, so a material can carry either layout; the builder returns this same array as its
        /// SupportedMaps.
        /// </summary>
        public static readonly GLPbrTextureSlotType[] SupportedSlots = {
            GLPbrTextureSlotType.BaseColor, GLPbrTextureSlotType.Metallic, GLPbrTextureSlotType.Roughness,
            GLPbrTextureSlotType.Height, GLPbrTextureSlotType.Normal, GLPbrTextureSlotType.AmbientOcclusion,
            GLPbrTextureSlotType.Opacity, GLPbrTextureSlotType.Emissive, GLPbrTextureSlotType.MetallicRoughness
        };

        public override GLPbrMaterialType Type {
            get { return GLPbrMaterialType.MetallicRoughness; }
        }

        public GlTexture2D BaseColor {
            get { return GetTexture(GLPbrTextureSlotType.BaseColor); }
            private set { FillTextureSlot(GLPbrTextureSlotType.BaseColor, value); }
        }

        public GlTexture2D MetallicMap {
            get { return GetTexture(GLPbrTextureSlotType.Metallic); }
            private set { FillTextureSlot(GLPbrTextureSlotType.Metallic, value); }
        }

        public GlTexture2D RoughnessMap {
            get { return GetTexture(GLPbrTextureSlotType.Roughness); }
            private set { FillTextureSlot(GLPbrTextureSlotType.Roughness, value); }
        }

        public GlTexture2D MetallicRoughness {
            get { return GetTexture(GLPbrTextureSlotType.MetallicRoughness); }
            private set { FillTextureSlot(GLPbrTextureSlotType.MetallicRoughness, value); }
        }

        public IGLPbrTextureSlot BaseColorMapSlot => GetTextureSlot(GLPbrTextureSlotType.BaseColor);
        public IGLPbrTextureSlot MetallicMapSlot => GetTextureSlot(GLPbrTextureSlotType.Metallic);
        public IGLPbrTextureSlot RoughnessMapSlot => GetTextureSlot(GLPbrTextureSlotType.Roughness);
        public IGLPbrTextureSlot MetallicRoughnessMapSlot => GetTextureSlot(GLPbrTextureSlotType.MetallicRoughness);

        public GLPbrMetallicRoughnessMaterial(bool ownsTextures) : base(SupportedSlots, new ParameterSet(), ownsTextures) {
        }

        public GLPbrMetallicRoughnessMaterial(ParameterSet additionalParameters, bool ownsTextures) : base(SupportedSlots, additionalParameters, ownsTextures) {
        }
	    
        /// <summary>
        /// Sets only the base color, normal, metallic, roughness and ambient occlusion slots, so
        /// the packed MetallicRoughness, height, opacity and emissive slots stay unset; each
        /// argument, null included, goes to FillTextureSlot as it is.
        /// </summary>
        public GLPbrMetallicRoughnessMaterial(GlTexture2D baseColor, GlTexture2D normalMap, GlTexture2D metallicMap, GlTexture2D roughnessMap, GlTexture2D aoMap, bool ownsTextures) : this(ownsTextures) {
            AoMap = aoMap;
            NormalMap = normalMap;
            BaseColor = baseColor;
            MetallicMap = metallicMap;
            RoughnessMap = roughnessMap;
        }
    }
}
