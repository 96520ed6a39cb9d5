/*
 * Metallic-roughness PBR material. It declares seven texture slots: base color, metallic and
 * roughness, plus the depth, normal, ambient-occlusion and opacity slots whose properties come
 * from the base class. Textures are either passed all at once through the full constructor or left
 * as empty slots, and the inherited Dispose releases them only when ownsTextures is true.
 */
using OpenTK.Graphics.OpenGL;
namespace Sybelio.OpenGL.PBR
{
    public class GLPbrMetallicRoughnessMaterial : GLPbrMaterialBase, IGLPbrMetallicRoughnessMaterial
    {
        #region SetMaps, GetMaps

        public GlTexture2D BaseColor
        {
            get { return this.GetTexture(GLPbrTextureSlotType.BaseColor); }
            private set { this.FillTextureSlot(GLPbrTextureSlotType.BaseColor, value); }
        }
        public GlTexture2D MetallicMap
        {
            get { return GetTexture(GLPbrTextureSlotType.Metallic); }
            private set { FillTextureSlot(GLPbrTextureSlotType.Metallic, value); }
        }
        public GlTexture2D RoughnessMap
        {
            get { return GetTexture(GLPbrTextureSlotType.Roughness); }
            private set { FillTextureSlot(GLPbrTextureSlotType.Roughness, value); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates every slot in SupportedSlots with a null texture. The static array is already
        /// initialized when the base constructor call reads it.
        /// </summary>
        public GLPbrMetallicRoughnessMaterial(bool ownsTextures)
            : base(GLPbrMetallicRoughnessMaterial.SupportedSlots, ownsTextures)
        { }

        /// <summary>
        /// Chaining to this(ownsTextures) first is required: the property setters fill only slots
        /// that already exist, so without the slots every assignment would be silently dropped. A
        /// null argument leaves its slot empty. The opacity slot has no parameter and stays empty
        /// here.
        /// </summary>
        public GLPbrMetallicRoughnessMaterial(GlTexture2D baseColor, GlTexture2D normalMap, GlTexture2D metallicMap, GlTexture2D roughnessMap, GlTexture2D aoMap, GlTexture2D depthMap, bool ownsTextures)
            : this(ownsTextures)
        {
            AoMap = aoMap;
            NormalMap = normalMap;
            BaseColor = baseColor;
            MetallicMap = metallicMap;
            RoughnessMap = roughnessMap;
            DepthMap = depthMap;
        }

        #endregion

        /// <summary>
        /// Height is not in this list, so a Height slot is never created for this material; a
        /// height map has to be turned into a depth texture before it can be used here.
        /// </summary>
        public static readonly GLPbrTextureSlotType[] SupportedSlots = new GLPbrTextureSlotType[]
            {
                    GLPbrTextureSlotType.BaseColor,
                    GLPbrTextureSlotType.Metallic,
                    GLPbrTextureSlotType.Roughness,

                    GLPbrTextureSlotType.Depth,
                    GLPbrTextureSlotType.Normal,
                    GLPbrTextureSlotType.AmbientOcclusion,
                    GLPbrTextureSlotType.Opacity
            };
        public override GLPbrMaterialType Type
        {
            get { return GLPbrMaterialType.MetallicRoughness; }
        }
    }
}
