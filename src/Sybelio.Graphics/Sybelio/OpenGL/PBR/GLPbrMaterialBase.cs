/*
 * Base for PBR materials: holds one texture slot per supported slot type in a dictionary fixed at
 * construction, and routes the named map properties and lookups through it. Each slot it creates
 * is subscribed to, and any slot's TextureChanged is raised again as the material's own
 * TextureChanged with the material as sender. Lookups of an unsupported slot type return null or
 * false rather than throwing. Dispose, guarded by mIsDisposed, disposes the extra parameters,
 * unhooks and disposes every slot, then calls OnDispose for subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public abstract class GLPbrMaterialBase : IGLPbrMaterial
    {
        public abstract GLPbrMaterialType Type { get; }

        protected readonly Dictionary<GLPbrTextureSlotType, GLPbrTextureSlot> mTextureSlots;

        public IEnumerable<IGLPbrTextureSlot> TextureSlots { get { return mTextureSlots.Values; } }

        /// <summary>
        /// The getter returns null for an unsupported or empty slot. The setter discards
        /// FillTextureSlot's result, so setting an unsupported map does nothing.
        /// </summary>
        public GlTexture2D HeightMap { get { return GetTexture(GLPbrTextureSlotType.Height); } protected set { FillTextureSlot(GLPbrTextureSlotType.Height, value); } }
        public GlTexture2D NormalMap { get { return GetTexture(GLPbrTextureSlotType.Normal); } protected set { FillTextureSlot(GLPbrTextureSlotType.Normal, value); } }
        public GlTexture2D AoMap { get { return GetTexture(GLPbrTextureSlotType.AmbientOcclusion); } protected set { FillTextureSlot(GLPbrTextureSlotType.AmbientOcclusion, value); } }
        public GlTexture2D OpacityMap { get { return GetTexture(GLPbrTextureSlotType.Opacity); } protected set { FillTextureSlot(GLPbrTextureSlotType.Opacity, value); } }
        public GlTexture2D EmissiveMap { get { return GetTexture(GLPbrTextureSlotType.Emissive); } protected set { FillTextureSlot(GLPbrTextureSlotType.Emissive, value); } }

        /// <summary>
        /// These return null when the material was not built with that slot type.
        /// </summary>
        public IGLPbrTextureSlot NormalMapSlot { get { return GetTextureSlot(GLPbrTextureSlotType.Normal); } }
        public IGLPbrTextureSlot AoMapSlot { get { return GetTextureSlot(GLPbrTextureSlotType.AmbientOcclusion); } }
        public IGLPbrTextureSlot OpacityMapSlot { get { return GetTextureSlot(GLPbrTextureSlotType.Opacity); } }
        public IGLPbrTextureSlot EmissiveMapSlot { get { return GetTextureSlot(GLPbrTextureSlotType.Emissive); } }
        public IGLPbrTextureSlot HeightMapSlot { get { return GetTextureSlot(GLPbrTextureSlotType.Height); } }

        public ParameterSet AdditionalParameters { get; private set; }

        public event GLPbrMaterialTextureChangedEventHandler TextureChanged;

        /// <summary>
        /// supportedSlots is enumerated twice, once by Count() and once by the loop. Duplicate
        /// types keep the first slot, but still count toward the capacity. The ownsTextures flag
        /// applies to every slot.
        /// </summary>
        public GLPbrMaterialBase(IEnumerable<GLPbrTextureSlotType> supportedSlots, ParameterSet additionalParameters, bool ownsTextures)
        {
            mTextureSlots = new Dictionary<GLPbrTextureSlotType, GLPbrTextureSlot>(supportedSlots.Count());
            AdditionalParameters = additionalParameters;
            foreach (var slot in supportedSlots)
            {
                InitializeTextureSlot(slot, ownsTextures);
            }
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
        /// Slot.Fill raises its event even when the same texture is passed again, so the material's
        /// TextureChanged fires for that as well.
        /// </summary>
        public bool FillTextureSlot(GLPbrTextureSlotType slotType, GlTexture2D texture)
        {
            GLPbrTextureSlot slot;
            if (mTextureSlots.TryGetValue(slotType, out slot))
            {
                slot.Fill(texture);
                return true;
            }
            return false;
        }

        private void InitializeTextureSlot(GLPbrTextureSlotType type, bool ownsTextures)
        {
            if (!mTextureSlots.ContainsKey(type))
            {
                var slot = new GLPbrTextureSlot(type, ownsTextures);
                // This subscription is what lets the material forward slot changes. Dispose
                // removes it.
                slot.TextureChanged += OnSlotTextureChangedEventHandler;
                mTextureSlots.Add(type, slot);
            }
        }

        private void RaiseTextureChanged(IGLPbrTextureSlot slot, GlTexture2D oldTexture, GlTexture2D newTexture)
        {
            // The handler is copied to a local so it cannot become null between the check and the
            // call.
            var ev = TextureChanged;
            if (ev != null)
            {
                ev(this, new GLPbrMaterialTextureChangedEventArgs(slot, oldTexture, newTexture));
            }
        }

        private void OnSlotTextureChangedEventHandler(object sender, GLPbrTextureSlotTextureChangedEventArgs e)
        {
            // The sender is the slot itself, which already carries its Type, so the Type in the
            // slot's event args is not forwarded.
            RaiseTextureChanged((IGLPbrTextureSlot)sender, e.OldTexture, e.NewTexture);
        }

        protected bool mIsDisposed = false;

        public void Dispose()
        {
            if (mIsDisposed)
            {
                return;
            }

            // The flag is set before any disposal, so a second or re-entrant call returns early.
            mIsDisposed = true;

            AdditionalParameters.Dispose();

            GLPbrTextureSlot slot;
            foreach (var kvp in mTextureSlots)
            {
                slot = kvp.Value;

                slot.TextureChanged -= OnSlotTextureChangedEventHandler;
                slot.DisposeObjects();
            }

            // OnDispose runs after the slots are disposed, so an override cannot rely on owned
            // slot textures still being usable.
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }
    }
}
