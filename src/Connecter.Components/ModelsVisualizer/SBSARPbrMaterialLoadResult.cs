/*
 * Describes the outcome of loading a PBR material from an SBSAR file. Instances are created only
 * through the static members: a shared not-found instance, a success that carries the material and
 * its SBS metadata, or a result listing the missing maps.
 */
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer
{
    class SBSARPbrMaterialLoadResult : PbrMaterialLoadResult
    {
        /// <summary>
        /// Every not-found outcome returns this one shared instance, so callers get the same object
        /// from each failed lookup.
        /// </summary>
        public static readonly SBSARPbrMaterialLoadResult NotFound = new SBSARPbrMaterialLoadResult
        {
            Status = PbrMaterialLoadStatus.NotFound
        };

        public static SBSARPbrMaterialLoadResult Successful(IGLPbrMaterial material, SBSMaterialMetadata materialMatadata)
        {
            return new SBSARPbrMaterialLoadResult
            {
                Material = material,
                SBSMaterialMetadata=materialMatadata
            };
        }

        public static SBSARPbrMaterialLoadResult WithMissingMaps(IEnumerable<GLPbrTextureSlotType> missingMaps)
        {
            return new SBSARPbrMaterialLoadResult(missingMaps)
            {
                MissingMaps = missingMaps,
                Status = PbrMaterialLoadStatus.MissingMaps
            };
        }

        /// <summary>
        /// Set only by Successful, so it stays null on the not-found and missing-maps results.
        /// </summary>
        public SBSMaterialMetadata SBSMaterialMetadata { get; private set; }

        private SBSARPbrMaterialLoadResult() { }

        private SBSARPbrMaterialLoadResult(IEnumerable<GLPbrTextureSlotType> missingMaps)
            : base(missingMaps) { }

    }
}
