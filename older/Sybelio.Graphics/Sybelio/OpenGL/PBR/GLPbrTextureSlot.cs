/*
 * A single texture slot of a material: a fixed slot type plus a replaceable texture reference,
 * which is empty while that reference is null.
 */
namespace Sybelio.OpenGL.PBR
{
    public class GLPbrTextureSlot : IGLPbrTextureSlot
    {
        #region Properties

        /// <summary>
        /// Derived from Texture alone, so assigning null to Texture empties the slot again.
        /// </summary>
        public bool IsEmpty
        {
            get { return Texture == null; }
        }

        public GlTexture2D Texture { get; set; }

        public GLPbrTextureSlotType Type { get; private set; }

        #endregion
        #region Constructors

        public GLPbrTextureSlot(GLPbrTextureSlotType type, GlTexture2D texture = null)
        {
            Texture = texture;
            Type = type;
        }

        #endregion
    }
}
