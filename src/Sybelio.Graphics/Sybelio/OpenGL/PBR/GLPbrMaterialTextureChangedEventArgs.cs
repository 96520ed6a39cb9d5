/*
 * Two immutable argument types that each carry the old and new texture of a texture change. One
 * names the slot object, and the other names only the slot type. Neither type derives from
 * EventArgs. Both hold exactly the values passed to their constructors.
 */
using Sybelio.Graphics;
using OpenTK;
using OpenTK.Graphics;

namespace Sybelio.OpenGL.PBR
{
        public class GLPbrMaterialTextureChangedEventArgs
        {
            public GlTexture2D OldTexture { get; private set; }
            public GlTexture2D NewTexture { get; private set; }
            public IGLPbrTextureSlot Slot { get; private set; }

            /// <summary>
            /// The slot comes first here, while the other constructor takes the slot type last, so
            /// the argument order differs between the two.
            /// </summary>
            public GLPbrMaterialTextureChangedEventArgs(IGLPbrTextureSlot slot, GlTexture2D oldTexture, GlTexture2D newTexture)
            {
                OldTexture = oldTexture;
                NewTexture = newTexture;
                Slot = slot;
            }
        }


        public class GLPbrTextureSlotTextureChangedEventArgs
        {
            public GlTexture2D OldTexture { get; private set; }
            public GlTexture2D NewTexture { get; private set; }
            public GLPbrTextureSlotType SlotType { get; private set; }

            public GLPbrTextureSlotTextureChangedEventArgs(GlTexture2D oldTexture, GlTexture2D newTexture, GLPbrTextureSlotType slotType)
            {
                OldTexture = oldTexture;
                NewTexture = newTexture;
                SlotType = slotType;
            }
        }

}
