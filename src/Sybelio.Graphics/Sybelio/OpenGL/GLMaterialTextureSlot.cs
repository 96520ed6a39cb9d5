namespace Sybelio.OpenGL
{
    using System;
    using OpenTK.Graphics.OpenGL;

    /// <summary>
    /// Slot for a material texture
    /// </summary>
    public class GLMaterialTextureSlot : IGLMaterialTextureSlot, IDisposable
    {
        // Owns Texture
        private bool mOwnsTexture;

        /// <summary>
        /// Texture of type 2D
        /// </summary>
        public GlTexture2D Texture { get; private set; }

        /// <summary>
        /// Type of texture
        /// </summary>
        public GLMaterialTextureSlotType Type { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">Type of the texture.</param>
        public GLMaterialTextureSlot(GLMaterialTextureSlotType type)
        {
            // Texture stays null until AssignTexture is called.
            this.Type = type;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="type">Type of the texture.</param>
        public GLMaterialTextureSlot(GlTexture2D texture, GLMaterialTextureSlotType type)
        {
            // Ownership stays false here, so Dispose leaves a texture passed to this constructor
            // for its caller to free.
            this.Texture = texture;
            this.Type = type;
        }

        /// <summary>
        /// Assigns a texture to this slot.
        /// </summary>
        /// <param name="texture">The texture.</param>
        /// <param name="ownsTexture">If set to <c>true</c> owns texture.</param>
        public void AssignTexture(GlTexture2D texture, bool ownsTexture)
        {
            this.Texture = texture;
            // Dispose frees Texture only when this flag is true, so pass true only when nothing
            // else will dispose the texture.
            mOwnsTexture = ownsTexture;
        }

        /// <summary>
        /// Disposes the texture if this slot owns it.
        /// </summary>
        public void Dispose()
        {
            // The null check covers a slot created empty and never assigned.
            if (mOwnsTexture && this.Texture != null)
            {
                this.Texture.Dispose();
            }
        }
    }
}
