/*
 * Describes the outcome of loading a PBR material. Because the constructors are protected,
 * instances come from the NotFound, Successful and WithMissingMaps factories. Callers check Status
 * or IsSuccessful, then read Material or MissingMaps.
 */
using System.Collections.Generic;
using System.Linq;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PbrMaterialLoadResult
    {
        /// <summary>
        /// A single shared instance is returned for every not-found result; it carries no material
        /// and an empty MissingMaps.
        /// </summary>
        public static readonly PbrMaterialLoadResult NotFound = new PbrMaterialLoadResult
        {
            Status = PbrMaterialLoadStatus.NotFound,
        };

        public static PbrMaterialLoadResult Successful(IGLPbrMaterial material)
        {
            // MissingMaps stays empty here, set by the parameterless constructor.
            return new PbrMaterialLoadResult
            {
                Material = material
            };
        }

        public static PbrMaterialLoadResult WithMissingMaps(IEnumerable<GLPbrTextureSlotType> missingMaps)
        {
            return new PbrMaterialLoadResult(missingMaps)
            {
                MissingMaps = missingMaps,
                Status = PbrMaterialLoadStatus.MissingMaps
            };
        }

        public bool IsSuccessful => Status == PbrMaterialLoadStatus.Successful;
        public PbrMaterialLoadStatus Status { get; protected set; }
        public IGLPbrMaterial Material { get; protected set; }
        public IEnumerable<GLPbrTextureSlotType> MissingMaps { get; protected set; }

        protected PbrMaterialLoadResult()
        {
            // Starts empty rather than null, so MissingMaps can be enumerated on results that list
            // no missing maps.
            MissingMaps = Enumerable.Empty<GLPbrTextureSlotType>();
        }

        protected PbrMaterialLoadResult(IEnumerable<GLPbrTextureSlotType> missingMaps)
        {
            MissingMaps = missingMaps;
        }
    }
}
