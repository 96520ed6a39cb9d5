using System;
using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public class GLPbrTextureSlot : IGLPbrTextureSlot
    {
        public bool IsEmpty { get { return Texture == null; } }

        public bool IsNotEmpty { get { return Texture != null; } }

        public bool OwnsTexture { get; set; }

        public GlTexture2D Texture { get; set; }

        public GLPbrTextureSlotType Type { get; private set; }

        public ParameterSet AdditionalParameters { get; private set; }

        public event GLPbrTextureSlotTextureChangedEventHandler TextureChanged;

        public GLPbrTextureSlot(GLPbrTextureSlotType type, bool ownsTexture, GlTexture2D texture = null)
        {
            Texture = texture;
            Type = type;
            OwnsTexture = ownsTexture;
            AdditionalParameters = new ParameterSet();
        }

        public void Clear()
        {
            Fill(null);
        }

        /// <summary>
        /// The old texture is captured before any disposal, so when the slot owns it, event
        /// handlers receive an already disposed texture as OldTexture. Filling with the same
        /// texture an owning slot already holds leaves that texture undisposed.
        /// </summary>
        public void Fill(GlTexture2D texture)
        {
            var oldTexture = Texture;
            if (OwnsTexture && Texture != null && Texture != texture)
            {
                Texture.Dispose();
                Texture = null;
            }
            Texture = texture;
            
            RaiseTextureChanged(oldTexture);
        }

        /// <summary>
        /// Disposes only an owned texture and leaves Texture set; no event is raised.
        /// </summary>
        internal void DisposeObjects()
        {
            if (OwnsTexture && Texture != null)
            {
                Texture.Dispose();
            }

            AdditionalParameters.Dispose();
        }

        private void RaiseTextureChanged(GlTexture2D oldTexture)
        {
            var ev = TextureChanged;
            if (ev != null)
            {
                ev(this, new GLPbrTextureSlotTextureChangedEventArgs(oldTexture, Texture, Type));
            }
        }
    }
}
