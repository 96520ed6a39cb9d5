/*
 * Keeps one texture slot of a PBR material in step with the visualizer: it holds the texture
 * loaded for the slot and a default texture, and decides which of the two the material's slot
 * shows. AssosiateWithMaterial must run first, since it binds the material slot that every fill
 * method writes to. After that, Fill replaces the loaded texture and shows it only while IsActive
 * is true, and clearing TextureSource to none puts the default back. The material slot is told not
 * to own its texture, and this object disposes both textures itself.
 */
using sybelio.ComponentModel;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;
using System;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    using PbrTextureSlotType = Connecter.PbrTextureSlotType;
    internal class PbrTextureSlot : NotifyingPropertyChangeObject, IPbrTextureSlot, IDisposable
    {
        private IGLPbrTextureSlot mTextureSlot;
        private bool mIsActive;
        private TextureSource mTextureSource;

        internal GlTexture2D DefaultTexture { get; private set; }

        internal GlTexture2D Texture { get; private set; }

        public bool IsActive
        {
            get { return mIsActive; }
            set
            {
                // Unchanged values raise no notifications. The setter only flips the flag and does
                // not refill the material slot; the value is read later by Fill and
                // AssosiateWithMaterial.
                if(mIsActive == value)
                {
                    return;
                }
                OnPropertyChanging(nameof(IsActive));
                mIsActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public PbrTextureSlotType SlotType { get; private set; }

        /// <summary>
        /// Core's slot contract reads the visualizer enum of the same name: the slot type is
        /// passed on by name, and a type that enum lacks (Emissive and the packed maps) as Unknown.
        /// </summary>
        Connecter.Components.ModelsVisualizer.PbrTextureSlotType IPbrTextureSlot.SlotType
        {
            get
            {
                Connecter.Components.ModelsVisualizer.PbrTextureSlotType slotType;
                return Enum.TryParse(SlotType.ToString(), out slotType) ? slotType : Connecter.Components.ModelsVisualizer.PbrTextureSlotType.Unknown;
            }
        }

        public TextureSource TextureSource
        {
            get
            {
                return mTextureSource;
            }
            set
            {
                // Unlike IsActive, this setter notifies even when the value is the same. A null or
                // none source needs AssosiateWithMaterial to have run, because the default fill
                // writes to the bound material slot; other sources leave the slot untouched here.
                OnPropertyChanging(nameof(TextureSource));
                mTextureSource = value;
                OnPropertyChanged(nameof(TextureSource));
                if (mTextureSource.IsNullOrNone())
                {
                    FillMaterialSlotWithDefaultTexture();
                }
            }
        }

        public PbrTextureSlot(PbrTextureSlotType slotType, bool isActive)
        {
            SlotType = slotType;
            mIsActive = isActive;
            mTextureSource = TextureSource.None;
        }

        public void AssosiateWithMaterial(IGLPbrMaterial material)
        {
            // Any texture kept from a previous material is disposed before the new slot is bound.
            // The default texture is created once and reused across materials.
            DisposeTexture();
            CreateDefaultTextureIfNotCreated();
            mTextureSlot = material.GetTextureSlot(SlotType.ToGLPbrSlotType());
            mTextureSlot.OwnsTexture = false;
            // A texture already present in the material slot is adopted as the loaded texture. It
            // is shown only when the slot is active; otherwise the default replaces it in the
            // material, while Texture keeps it for later.
            if (!mTextureSlot.IsEmpty)
            {
                Texture = mTextureSlot.Texture;
                if (!IsActive)
                {
                    FillMaterialSlotWithDefaultTexture();
                }
            }
            else
            {
                FillMaterialSlotWithDefaultTexture();
            }
        }

        public void FillMaterialSlotWithDefaultTexture()
        {
            mTextureSlot.Fill(DefaultTexture);
        }

        public void FillWithLoadedTexture()
        {
            mTextureSlot.Fill(Texture);
        }

        public void Fill(GlTexture2D texture)
        {
            DisposeTexture();
            Texture = texture;
            if (IsActive)
            {
                FillWithLoadedTexture();
            }
        }

        public void Dispose()
        {
            if (DefaultTexture != null)
            {
                DefaultTexture.Dispose();
                DefaultTexture = null;
            }
            DisposeTexture();
        }

        private void DisposeTexture()
        {
            if (Texture != null)
            {
                Texture.Dispose();
                Texture = null;
            }
        }

        private void CreateDefaultTextureIfNotCreated()
        {
            if (DefaultTexture == null)
            {
                DefaultTexture = DefaultTexturesProvider.GetDefaultTexture(SlotType);
            }
        }
    }
}
