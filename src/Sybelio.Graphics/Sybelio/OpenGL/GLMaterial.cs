/*
 * Keeps one texture slot per slot type, along with a shininess setting and a parameter set.
 * FillTextureSlot creates a slot the first time a type is filled, and later fills reuse that slot.
 * The lookup methods use TryGetValue, so an absent slot type gives false or null rather than an
 * exception. Dispose releases the parameter set first, then each slot, and then empties the
 * dictionary.
 */
using Sybelio.Graphics;
using System;
using System.Collections.Generic;

namespace Sybelio.OpenGL
{
    public class GLMaterial : IMaterial, IDisposable
    {
        /// <summary>
        /// The dictionary key allows at most one slot per type, so a second fill of a type reuses
        /// the first slot.
        /// </summary>
        private readonly Dictionary<GLMaterialTextureSlotType, GLMaterialTextureSlot> mTextureSlots = new Dictionary<GLMaterialTextureSlotType, GLMaterialTextureSlot>();

        public int TexturesCount { get { return mTextureSlots.Count; } }
        public IEnumerable<IGLMaterialTextureSlot> TextureSlots { get { return mTextureSlots.Values; } }

        public GLMaterialShininess Shininess { get; set; }

        public ParameterSet AdditionalParameters { get; private set; }

        public GLMaterial()
        {
            // Uses the default strength of 1, so Shininess.Value starts at 1 × 1 = 1.
            Shininess = new GLMaterialShininess(1f);
            AdditionalParameters = new ParameterSet();
        }

        public bool ContainsSlot(GLMaterialTextureSlotType slotType)
        {
            return mTextureSlots.ContainsKey(slotType);
        }

        public bool ContainsTexture(GLMaterialTextureSlotType slotType)
        {
            // A slot filled with a null texture still passes ContainsSlot but fails this check.
            return GetTexture(slotType) != null;
        }

        public GlTexture2D GetTexture(GLMaterialTextureSlotType slotType)
        {
            GLMaterialTextureSlot slot = null;
            if (mTextureSlots.TryGetValue(slotType, out slot))
            {
                return slot.Texture;
            }

            return null;
        }

        public IGLMaterialTextureSlot GetSlot(GLMaterialTextureSlotType slotType)
        {
            GLMaterialTextureSlot slot = null;
            if (mTextureSlots.TryGetValue(slotType, out slot))
            {
                return slot;
            }

            return null;
        }

        /// <summary>
        /// Adds a slot only if none exists for this type, then always hands the texture and
        /// ownership flag to that slot's AssignTexture.
        /// </summary>
        public void FillTextureSlot(GLMaterialTextureSlotType slotType, GlTexture2D texture, bool ownsTexture)
        {
            GLMaterialTextureSlot slot = null;
            if (!mTextureSlots.TryGetValue(slotType, out slot))
            {
                slot = new GLMaterialTextureSlot(slotType);
                mTextureSlots.Add(slotType, slot);
            }

            slot.AssignTexture(texture, ownsTexture);
        }

        /// <summary>
        /// Returns true only if a slot of this type was present and has now been taken out of the
        /// dictionary.
        /// </summary>
        public bool RemoveSlot(GLMaterialTextureSlotType slotType)
        {
            GLMaterialTextureSlot slot = null;
            if (mTextureSlots.TryGetValue(slotType, out slot))
            {
                mTextureSlots.Remove(slotType);
                return true;
            }

            return false;
        }

        public void Dispose() 
        {
            AdditionalParameters.Dispose();
            // Each slot is disposed before Clear, because the slots are unreachable once they
            // leave the dictionary.
            foreach (var pair in mTextureSlots)
            {
                pair.Value.Dispose();
            }

            mTextureSlots.Clear();
        }
    }
}
