/*
 * Summary of loading materials: whether any materials were present, and the exceptions collected
 * while loading their textures.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer {
    internal class MaterialsLoadResult {
        public bool HasMaterials {
            get;
            private set;
        }

        public IEnumerable<Exception> TextureLoadErrors {
            get;
            private set;
        }

        public MaterialsLoadResult(bool hasMaterials, IEnumerable<Exception> textureLoadErrors) {
            HasMaterials = hasMaterials;
            TextureLoadErrors = textureLoadErrors;
        }

        /// <summary>
        /// One shared instance for the no-materials case, with an empty error sequence rather than
        /// null.
        /// </summary>
        public static MaterialsLoadResult MaterialsNotAvailable = new MaterialsLoadResult(false, Enumerable.Empty<Exception>());
    }
}
