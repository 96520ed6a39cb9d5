/*
 * A specular-glossiness PBR material whose named texture properties are thin views over the base
 * class's slot storage: getters read a slot by its type, and private setters fill that slot.
 */
using System;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrSpecularGlossinessMaterial: GLPbrMaterialBase, IGLPbrSpecularGlossinessMaterial
    {
        /// <summary>
        /// These are the seven slots this material accepts. They are passed to the base constructor
        /// and reused as the builder's SupportedMaps.
        /// </summary>
        public static readonly GLPbrTextureSlotType[] SupportedSlots = new []{
            GLPbrTextureSlotType.Diffuse, GLPbrTextureSlotType.Specular,
            GLPbrTextureSlotType.Glossiness, GLPbrTextureSlotType.Depth,
            GLPbrTextureSlotType.Normal, GLPbrTextureSlotType.AmbientOcclusion,
            GLPbrTextureSlotType.Opacity };

        public override GLPbrMaterialType Type => GLPbrMaterialType.SpecularGlossiness;

        public GlTexture2D Diffuse
        {
            get { return GetTexture(GLPbrTextureSlotType.Diffuse); }
            private set { FillTextureSlot(GLPbrTextureSlotType.Diffuse, value); }
        }

        public GlTexture2D SpecularMap
        {
            get { return GetTexture(GLPbrTextureSlotType.Specular); }
            private set { FillTextureSlot(GLPbrTextureSlotType.Specular, value); }
        }

        public GlTexture2D GlossinessMap
        {
            get { return GetTexture(GLPbrTextureSlotType.Glossiness); }
            private set { FillTextureSlot(GLPbrTextureSlotType.Glossiness, value); }
        }

        public GLPbrSpecularGlossinessMaterial(bool ownsTextures) : base(SupportedSlots, ownsTextures) { }
        /// <summary>
        /// Chains to the ownsTextures constructor first, so the base is set up with SupportedSlots
        /// before any slot is filled. This constructor leaves the opacity slot empty.
        /// </summary>
        public GLPbrSpecularGlossinessMaterial(GlTexture2D diffuse, GlTexture2D normalMap, GlTexture2D specularMap, GlTexture2D glossinessMap, GlTexture2D aoMap, GlTexture2D depthMap, bool ownsTextures) :
            this(ownsTextures)
        {
            AoMap = aoMap;
            NormalMap = normalMap;
            Diffuse = diffuse;
            SpecularMap = specularMap;
            GlossinessMap = glossinessMap;
            DepthMap = depthMap;
        }

    }
}
