/*
 * Lists which material texture slots should be loaded; the constructor runs the parameterless
 * constructor before storing the list.
 */
using System.Collections.Generic;
using System.Linq;
using Sybelio.OpenGL;

namespace Connecter.Components.ModelsVisualizer {
    internal partial class MaterialLoadOptions {
        public IEnumerable<GLMaterialTextureSlotType> TextureSlotsToLoad {
            get;
            private set;
        }

        public MaterialLoadOptions(IEnumerable<GLMaterialTextureSlotType> textureSlotsToLoad) : this() {
            TextureSlotsToLoad = textureSlotsToLoad;
        }

        public bool ShouldLoadSlot(GLMaterialTextureSlotType slotType) {
            // Scans the stored sequence on each call; a null list throws ArgumentNullException.
            return TextureSlotsToLoad.Contains(slotType);
        }
    }
}
