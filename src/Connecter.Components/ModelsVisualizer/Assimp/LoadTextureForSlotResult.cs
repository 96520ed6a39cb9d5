/*
 * Outcome of loading a texture for a material slot: it holds either the loaded GL texture or the
 * exception that was raised. Each factory method sets one of the two and leaves the other null.
 */
using Sybelio.OpenGL;
using System;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    class LoadTextureForSlotResult
    {
        public static LoadTextureForSlotResult Successful(GlTexture2D texture)
        {
            return new LoadTextureForSlotResult(texture, null);
        }

        public static LoadTextureForSlotResult Failed(Exception exception)
        {
            return new LoadTextureForSlotResult(null, exception);
        }

        public GlTexture2D Texture { get; private set; }
        public Exception Exception { get; private set; }

        /// <summary>
        /// Each flag checks only its own property, so callers should test the one that matches the
        /// factory they expect.
        /// </summary>
        public bool IsSuccessful { get { return this.Texture != null; } }
        public bool HasFailed { get { return this.Exception != null; } }

        private LoadTextureForSlotResult(GlTexture2D texture, Exception exception)
        {
            this.Texture = texture;
            this.Exception = exception;
        }
    }
}
