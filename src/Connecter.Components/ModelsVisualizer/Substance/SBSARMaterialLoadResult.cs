using Connecter.Components.ModelsVisualizer.PBR;
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    /// <summary>
    /// Reflects the result of SBSAR material load process
    /// </summary>
    internal class SBSARMaterialLoadResult : PbrMaterialLoadResult
    {
        #region Constructors private
        /// <summary>
        /// This is the substance-archive variant of the result. ModifiedInputs starts empty so it
        /// is never null unless a caller passes null to Successful.
        /// </summary>
        private SBSARMaterialLoadResult() :
            base()
        {
            this.ModifiedInputs = Enumerable.Empty<SBSMaterialInputMetadata>();
        }

        private SBSARMaterialLoadResult(IEnumerable<GLPbrTextureSlotType> missingMaps) :
            base(missingMaps)
        {
            this.ModifiedInputs = Enumerable.Empty<SBSMaterialInputMetadata>();
        }
        #endregion Constructors private

        #region Factory methods
        /// <summary>
        /// Instantiates a new result object for a SBSAR material
        /// </summary>
        public static SBSARMaterialLoadResult Successful(
            IGLPbrMaterial material,
            SBSMaterialMetadata materialMatadata,
            IEnumerable<SBSMaterialInputMetadata> modifiedInputs)
        {
            // SBSMaterialMetadata is set only here. Failure results leave it null.
            return new SBSARMaterialLoadResult{
                Material = material,
                SBSMaterialMetadata = materialMatadata,
                ModifiedInputs = modifiedInputs
            };
        }

        /// <summary>
        /// Instantiates a new result object for a failed material load due to missing mandatory maps
        /// </summary>
        public static new SBSARMaterialLoadResult WithMissingMaps(
            IEnumerable<GLPbrTextureSlotType> missingMaps
            )
        {
            // This hides the base factory with "new". A call through
            // PbrMaterialLoadResult.WithMissingMaps returns a base instance, not this type.
            return new SBSARMaterialLoadResult(missingMaps)
            {
                MissingMaps = missingMaps,
                Status = PbrMaterialLoadStatus.MissingMaps
            };
        }

        /// <summary>
        /// Occurs when material file is not found into Material Directory Path
        /// </summary>
        public static readonly new SBSARMaterialLoadResult MaterialNotFound =
            new SBSARMaterialLoadResult
            {
                Status = PbrMaterialLoadStatus.MaterialNotFound
            };

        /// <summary>
        /// These static fields also hide the base fields. Reading them through the base type yields
        /// the base instances, which are separate objects.
        /// </summary>
        public static readonly new SBSARMaterialLoadResult WorkflowNotRecognized =
            new SBSARMaterialLoadResult
            {
                Status = PbrMaterialLoadStatus.WorkflowNotRecognized
            };
        #endregion //Factory methods

        #region Instance Properties
        public SBSMaterialMetadata SBSMaterialMetadata { get; private set; }
        /// <summary>
        /// Gets modified substance arhitect metadata
        /// </summary>
        public IEnumerable<SBSMaterialInputMetadata> ModifiedInputs { get; private set; }
        #endregion //Instance Properties
    }
}
