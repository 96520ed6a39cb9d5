/*
 * Binds one sampler uniform name to a texture unit, optionally with a texture, and uses an
 * ownership flag to decide whether the slot may dispose that texture. Activate binds the texture
 * to the unit and writes the unit's index into the uniform, through the owning program. FillSlot
 * and Dispose release the current texture only when the slot owns it, but they always drop the
 * reference.
 */
using OpenTK.Graphics.OpenGL;
using System;

namespace Sybelio.OpenGL
{
    public class GLShaderTextureSlot : IDisposable
    {
        public IGLShaderProgram ShaderProgram { get; private set; }
        public string TextureName { get; private set; }
        public TextureUnit TextureUnit { get; private set; }

        public IGLTexture Texture { get; private set; }
        public bool OwnsTexture { get; private set; }

        public GLShaderTextureSlot(IGLShaderProgram shaderProgram, string textureName, IGLTexture texture, TextureUnit textureUnit, bool ownsTexture)
        {
            ShaderProgram = shaderProgram;
            TextureName = textureName;
            TextureUnit = textureUnit;
            OwnsTexture = ownsTexture;

            Texture = texture;
        }

        public void Activate()
        {
            // An empty slot binds nothing and leaves the uniform at its last value.
            if (Texture!=null)
            {
                Texture.Activate(TextureUnit);
                // The uniform receives the index form of the unit. SetInt goes through glUniform,
                // so the owning program must be current.
                ShaderProgram.SetInt(TextureName, TextureUnit.ToShaderTextureIndex());
            }
        }

        public void FillSlot(IGLTexture texture, bool ownsTexture = false)
        {
            // The old texture is released before the new one is stored, so ownership never covers
            // two textures at once.
            DisposeTextureIfOwned();
            Texture = texture;
            OwnsTexture = ownsTexture;
        }

        public void Dispose()
        {
            DisposeTextureIfOwned();
        }

        private void DisposeTextureIfOwned()
        {
            if (Texture != null)
            {
                if (OwnsTexture)
                {
                    Texture.Dispose();
                }
                // The reference is cleared even for a texture the slot does not own, so a second
                // Dispose or fill finds nothing to release.
                Texture = null;
            }
        }
    }
}
