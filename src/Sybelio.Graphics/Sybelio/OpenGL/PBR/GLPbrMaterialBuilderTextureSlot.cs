using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    /// <summary>
    /// Class representing a material texture slot of a specific type.
    /// </summary>
    public class GLPbrMaterialBuilderTextureSlot : IGLPbrMaterialBuilderTextureSlot
    {
        /// <summary>
        /// Gets the texture.
        /// </summary>
        /// <value>The texture.</value>
        public GlTexture2D Texture { get; private set; }
        /// <summary>
        /// Gets the additional parameters.
        /// </summary>
        /// <value>The additional parameters.</value>
        public ParameterSet AdditionalParameters { get; private set; }
        /// <summary>
        /// Gets the slot type.
        /// </summary>
        /// <value>The type.</value>
        public GLPbrTextureSlotType Type { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Sybelio.OpenGL.PBR.GLPbrMaterialBuilderTextureSlot"/> class.
        /// </summary>
        /// <param name="slotType">Slot type.</param>
        /// <param name="texture">Texture.</param>
        public GLPbrMaterialBuilderTextureSlot(GLPbrTextureSlotType slotType, GlTexture2D texture)
        {
            // The slot type is fixed at construction; the private setters mean it cannot be
            // changed afterwards.
            Type = slotType;
            // The texture is stored exactly as given. Nothing here checks it for null.
            Texture = texture;
            // Each slot gets its own new ParameterSet, so parameters added to one slot never show
            // up on another.
            AdditionalParameters = new ParameterSet();
        }
    }
}
