/*
 * Base class for PBR materials that keeps one texture slot per supported slot type in a dictionary
 * built once by the constructor. Every texture access (the shared map properties, GetTexture and
 * FillTextureSlot) goes through that dictionary, so an unsupported slot type reads as null and
 * ignores writes. Subclasses choose the slot set through the constructor and the material kind
 * through Type. Dispose releases the slot textures only when the material was created as their
 * owner, then runs the OnDispose hook.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sybelio.OpenGL.PBR
{
    public abstract class GLPbrMaterialBase : IGLPbrMaterial, IDisposable
    {
        #region Variables

        /// <summary>
        /// Fixed at construction and read only by Dispose, which uses it to decide whether the slot
        /// textures are released with the material.
        /// </summary>
        private readonly bool mOwnsTextures;
        protected readonly Dictionary<GLPbrTextureSlotType, GLPbrTextureSlot> mTextureSlots;
        protected bool mIsDisposed;

        #endregion
        #region Constructors
        public GLPbrMaterialBase(IEnumerable<GLPbrTextureSlotType> additionalSupportedSlots, bool ownsTextures)
        {
            mOwnsTextures = ownsTextures;
            // The sequence is enumerated twice, once to size the dictionary and once in the loop.
            // Duplicate types only use up capacity, because InitializeTextureSlot adds each type
            // once.
            var slotsCount = additionalSupportedSlots.Count();
            mTextureSlots = new Dictionary<GLPbrTextureSlotType, GLPbrTextureSlot>(slotsCount);
            foreach (var type in additionalSupportedSlots)
            {
                InitializeTextureSlot(type);
            }
        }

        #endregion
        #region Properties

        public abstract GLPbrMaterialType Type
        {
            get;
        }

        #endregion
        #region Maps

        public GlTexture2D DepthMap
        {
            get { return GetTexture(GLPbrTextureSlotType.Depth); }
            // FillTextureSlot returns false without throwing when the material has no Depth slot,
            // so this setter then does nothing and the getter keeps returning null. The other
            // three map setters behave the same way for their slots.
            protected set { FillTextureSlot(GLPbrTextureSlotType.Depth, value); }
        }
        public GlTexture2D NormalMap
        {
            get { return GetTexture(GLPbrTextureSlotType.Normal); }
            protected set { FillTextureSlot(GLPbrTextureSlotType.Normal, value); }
        }
        public GlTexture2D AoMap
        {
            get { return GetTexture(GLPbrTextureSlotType.AmbientOcclusion); }
            protected set { FillTextureSlot(GLPbrTextureSlotType.AmbientOcclusion, value); }
        }
        public GlTexture2D OpacityMap
        {
            get { return GetTexture(GLPbrTextureSlotType.Opacity); }
            protected set { FillTextureSlot(GLPbrTextureSlotType.Opacity, value); }
        }

        #endregion
        #region IGLPbrMaterial implementation
        #region TextureSlots

        public IEnumerable<IGLPbrTextureSlot> TextureSlots
        {
            // Includes empty slots. A slot whose Texture is null still appears here, so callers
            // check IsEmpty.
            get { return mTextureSlots.Values; }
        }
        public bool SupportsTextureSlot(GLPbrTextureSlotType slotType)
        {
            return mTextureSlots.ContainsKey(slotType);
        }
        public IGLPbrTextureSlot GetTextureSlot(GLPbrTextureSlotType slotType)
        {
            GLPbrTextureSlot slot;
            if (mTextureSlots.TryGetValue(slotType, out slot))
            {
                return slot;
            }
            return null;
        }
        public GlTexture2D GetTexture(GLPbrTextureSlotType slotType)
        {
            GLPbrTextureSlot slot;
            if (mTextureSlots.TryGetValue(slotType, out slot))
            {
                return slot.Texture;
            }
            return null;
        }
        /// <summary>
        /// Replaces any texture already in the slot without disposing it. Returns false, and
        /// changes nothing, when the slot type was not set up by the constructor.
        /// </summary>
        public bool FillTextureSlot(GLPbrTextureSlotType slotType, GlTexture2D texture)
        {
            GLPbrTextureSlot slot;
            if (mTextureSlots.TryGetValue(slotType, out slot))
            {
                slot.Texture = texture;
                return true;
            }
            return false;
        }
        #endregion
        #endregion

        #region Initialization
        private void InitializeTextureSlot(GLPbrTextureSlotType type)
        {
            // This check is what turns repeated types in the constructor's sequence into a single
            // slot; without it, Dictionary.Add would throw on the second copy.
            if (!mTextureSlots.ContainsKey(type))
            {
                mTextureSlots.Add(type, new GLPbrTextureSlot(type));
            }
        }

        #endregion
        #region Disposal

        /// <summary>
        /// Safe to call more than once, because the flag is set before any work is done and later
        /// calls return at once. The slots keep their references to the disposed textures
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }

            mIsDisposed = true;

            // When the material does not own its textures, they are left for their creator to
            // dispose.
            if (mOwnsTextures)
            {
                foreach (var item in mTextureSlots)
                {
                    if (item.Value.Texture != null)
                    {
                        item.Value.Texture.Dispose();
                    }
                }
            }

            OnDispose();
        }
        /// <summary>
        /// Hook for subclasses. It runs once, after any owned textures have been disposed.
        /// </summary>
        protected virtual void OnDispose()
        { }

        #endregion
    }
}
