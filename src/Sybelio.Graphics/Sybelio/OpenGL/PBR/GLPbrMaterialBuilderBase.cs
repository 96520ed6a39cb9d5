/*
 * Base for builders that collect a texture and a ParameterSet per slot type, plus one
 * material-wide ParameterSet. DisposeObjects releases all of these, and subclasses decide when to
 * call it.
 */
using System.Collections.Generic;
using System.Linq;
using Sybelio.Graphics;

namespace Sybelio.OpenGL.PBR
{
    public abstract class GLPbrMaterialBuilderBase
    {
        /// <summary>
        /// ToArray returns a snapshot, so later changes to mLoadedTextures do not affect it.
        /// </summary>
        public IEnumerable<GlTexture2D> Textures { get { return mLoadedTextures.Values.Select(e => e.Texture).ToArray(); } }

        public IEnumerable<IGLPbrMaterialBuilderTextureSlot> LoadedTexturesSlots { get { return mLoadedTextures.Values; } }

        public ParameterSet AdditionalMaterialParameters { get; private set; }

        protected readonly Dictionary<GLPbrTextureSlotType, GLPbrMaterialBuilderTextureSlot> mLoadedTextures = new Dictionary<GLPbrTextureSlotType, GLPbrMaterialBuilderTextureSlot>();

        protected GLPbrMaterialBuilderBase()
        {
            AdditionalMaterialParameters = new ParameterSet();
        }
        
        /// <summary>
        /// Returns null when nothing is loaded for that slot type.
        /// </summary>
        public ParameterSet GetTextureSlotParameterSet(GLPbrTextureSlotType slotType)
        {
            GLPbrMaterialBuilderTextureSlot slot;
            if (mLoadedTextures.TryGetValue(slotType, out slot))
            {
                return slot.AdditionalParameters;
            }
            return null;
        }

        protected void DisposeObjects()
        {
            GLPbrMaterialBuilderTextureSlot slot;
            foreach (var kvp in mLoadedTextures)
            {
                slot = kvp.Value;
                // Each loaded texture is disposed with no ownership check.
                slot.Texture.Dispose();
                slot.AdditionalParameters.Dispose();
            }
            AdditionalMaterialParameters.Dispose();
        }
    }
}
