/*
 * Describes the outcome of loading a PBR material: a status, the material on success and the
 * texture slots that were missing. Results come from the static NotFound, Successful and
 * WithMissingMaps members or from derived classes, because the constructors are protected.
 */
using System.Collections.Generic;
using System.Linq;
using Sybelio.OpenGL.PBR;

namespace Connecter.Model.ModelsVisualizer
{
    internal class PbrMaterialLoadResult
    {
		/// <summary>
		/// One shared instance serves every not-found result.
		/// </summary>
		public static readonly PbrMaterialLoadResult NotFound = new PbrMaterialLoadResult
		{
			Status = PbrMaterialLoadStatus.NotFound
		};

        /// <summary>
        /// Status is not assigned here, so it keeps the enum's default value; IsSuccessful depends
        /// on that value being Successful.
        /// </summary>
        public static PbrMaterialLoadResult Successful(IGLPbrMaterial material)
        {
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

        public bool IsSuccessful
        {
            get
            {
                return Status == PbrMaterialLoadStatus.Successful;
            }
        }
        public PbrMaterialLoadStatus Status { get; protected set; }
        public IGLPbrMaterial Material { get; protected set; }
        public IEnumerable<GLPbrTextureSlotType> MissingMaps { get; protected set; }

        protected PbrMaterialLoadResult()
        {
            // The empty default lets callers enumerate MissingMaps on results without missing
            // maps, without checking for null.
            MissingMaps = Enumerable.Empty<GLPbrTextureSlotType>();
        }

        protected PbrMaterialLoadResult(IEnumerable<GLPbrTextureSlotType> missingMaps)
        {
            MissingMaps = missingMaps;
        }
    }
}
