/*
 * Defines a specular-glossiness PBR material whose textures are held in base-class slots keyed by
 * GLPbrTextureSlotType. Each texture property reads through GetTexture and writes through
 * FillTextureSlot for its slot type. Each slot property returns the slot object for that same
 * type. The constructors pass SupportedSlots, a parameter set and the ownsTextures flag to the
 * base. The texture-taking constructor chains to the plain one first, so the slots exist before it
 * fills them.
 */
using System;
using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrSpecularGlossinessMaterial : GLPbrMaterialBase, IGLPbrSpecularGlossinessMaterial
    {
        #region IGLPbrMaterial impl

        public override GLPbrMaterialType Type
        {
            get
            {
                return GLPbrMaterialType.SpecularGlossiness;
            }
        }

        #endregion

        #region IGLPbrSpecularGlossinessMaterial impl

        /// <summary>
        /// Setters are private, so these textures are assigned only from this class's constructors.
        /// </summary>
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

        /// <summary>
        /// The combined specular-glossiness texture has its own slot, apart from the separate
        /// SpecularMap and GlossinessMap slots.
        /// </summary>
        public GlTexture2D SpecularGlossiness
        {
            get { return GetTexture(GLPbrTextureSlotType.SpecularGlossiness); }
            private set { FillTextureSlot(GLPbrTextureSlotType.SpecularGlossiness, value); }
        }

        public IGLPbrTextureSlot DiffuseMapSlot
        {
            get { return GetTextureSlot(GLPbrTextureSlotType.Diffuse); }
        }

        public IGLPbrTextureSlot SpecularMapSlot
        {
            get { return GetTextureSlot(GLPbrTextureSlotType.Specular); }
        }

        public IGLPbrTextureSlot GlossinessMapSlot
        {
            get { return GetTextureSlot(GLPbrTextureSlotType.Glossiness); }
        }

        public IGLPbrTextureSlot SpecularGlossinessMapSlot
        {
            get { return GetTextureSlot(GLPbrTextureSlotType.SpecularGlossiness); }
        }

        #endregion

        /// <summary>
        /// Slot types this material registers with the base. It includes Normal, Height and other
        /// types that have no property here; inherited members such as NormalMap reach them.
        /// </summary>
        public static readonly GLPbrTextureSlotType[] SupportedSlots = new []
        {
            GLPbrTextureSlotType.Diffuse,
            GLPbrTextureSlotType.Specular,
            GLPbrTextureSlotType.Glossiness,
            GLPbrTextureSlotType.Height,
            GLPbrTextureSlotType.Normal,
            GLPbrTextureSlotType.AmbientOcclusion,
            GLPbrTextureSlotType.Opacity,
            GLPbrTextureSlotType.Emissive,
            GLPbrTextureSlotType.SpecularGlossiness
        };

        #region Constructors

        /// <summary>
        /// Starts with a new ParameterSet and passes ownsTextures to the base unchanged.
        /// </summary>
        public GLPbrSpecularGlossinessMaterial(bool ownsTextures)
            : base(SupportedSlots, new ParameterSet(), ownsTextures)
        {
        }

        public GLPbrSpecularGlossinessMaterial(ParameterSet additionalParameters, bool ownsTextures)
            : base(SupportedSlots, additionalParameters, ownsTextures)
        {
        }

        /// <summary>
        /// Chaining to this(ownsTextures) builds the slots first. The property setters then fill
        /// them; AoMap and NormalMap are inherited setters.
        /// </summary>
        public GLPbrSpecularGlossinessMaterial(GlTexture2D diffuse, GlTexture2D normalMap, GlTexture2D specularMap,
            GlTexture2D glossinessMap, GlTexture2D aoMap, bool ownsTextures)
            : this(ownsTextures)
        {
            AoMap = aoMap;
            NormalMap = normalMap;
            Diffuse = diffuse;
            SpecularMap = specularMap;
            GlossinessMap = glossinessMap;
        }

        #endregion
    }
}
