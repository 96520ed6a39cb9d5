using Sybelio.OpenGL;
using System;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// The outcome of one TextureLoader call: the texture on success, else the status and, for an
    /// unexpected error, its exception.
    /// </summary>
    internal class TextureLoadResult
    {
        public static TextureLoadResult WithTexture(GlTexture2D texture)
        {
            return new TextureLoadResult(TextureLoadStatus.Successful, texture, null);
        }

        public static TextureLoadResult ReadingImageFailed
        {
            get { return new TextureLoadResult(TextureLoadStatus.ReadingImageFailed, null, null); }
        }

        public static TextureLoadResult FromUnexpectedError(Exception exception)
        {
            return new TextureLoadResult(TextureLoadStatus.UnexpectedError, null, exception);
        }

        public TextureLoadStatus Status { get; private set; }
        public GlTexture2D Texture { get; private set; }
        public Exception Exception { get; private set; }

        public bool IsSuccessful { get { return Status == TextureLoadStatus.Successful; } }

        private TextureLoadResult(TextureLoadStatus status, GlTexture2D texture, Exception exception)
        {
            Status = status;
            Texture = texture;
            Exception = exception;
        }
    }
}
