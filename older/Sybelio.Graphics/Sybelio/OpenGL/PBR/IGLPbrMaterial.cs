/*
 * A disposable PBR material of one workflow type, exposing its texture slots and lookups of a slot
 * or its texture by slot type.
 */
using System;
using System.Collections.Generic;

namespace Sybelio.OpenGL.PBR {
    public interface IGLPbrMaterial: IDisposable {
        GLPbrMaterialType Type { get; }

        IEnumerable<IGLPbrTextureSlot> TextureSlots { get; }
        bool SupportsTextureSlot(GLPbrTextureSlotType slotType);
        IGLPbrTextureSlot GetTextureSlot(GLPbrTextureSlotType slotType);
        GlTexture2D GetTexture(GLPbrTextureSlotType slotType);
    }
}
