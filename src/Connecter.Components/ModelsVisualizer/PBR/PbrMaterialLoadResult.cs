using Sybelio.OpenGL.PBR;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Connecter.IO;
using System.Collections.Generic;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.PBR
{ 
    /// <summary>
    /// Refelect the Result of a PBR Material loading
    /// </summary>
    internal class PbrMaterialLoadResult
    {
        #region Instance methods
        /// <summary>
        /// Starts every result with no warnings and empty, non-null MissingMaps and
        /// IgnoredFileNames, so readers can enumerate them without null checks.
        /// </summary>
        protected PbrMaterialLoadResult()
        {
            this.Warnings = MaterialLoadResultWarnings.None;
            this.MissingMaps = Enumerable.Empty<GLPbrTextureSlotType>();
            this.IgnoredFileNames = Enumerable.Empty<FileName>();
        }

        #endregion //Instance methods

        #region Constructors protected
        /// <summary>
        /// Stores the given missing maps. The caller must not pass null, or the non-null guarantee
        /// on MissingMaps is lost.
        /// </summary>
        protected PbrMaterialLoadResult(IEnumerable<GLPbrTextureSlotType> missingMaps) : this()
        {
            this.MissingMaps = missingMaps;
        }
        #endregion //Constructors protected

        #region Factory methods
        public static PbrMaterialLoadResult Successful(
           IGLPbrMaterial material)
        {
            // Forwards an empty ignored-file list, so this overload never raises the ignored-files
            // warning.
            return PbrMaterialLoadResult.Successful(material, Enumerable.Empty<FileName>());
        }

        public static PbrMaterialLoadResult Successful(
              IGLPbrMaterial material, IEnumerable<FileName> ignoredFileNames)
        {
            var ret = new PbrMaterialLoadResult()
            {
                Material = material,
                IgnoredFileNames = ignoredFileNames
            };
            // Any() throws on a null sequence, so ignoredFileNames must not be null. A single
            // ignored file is enough to raise the warning.
            if (ignoredFileNames.Any())
            {
                ret.Warnings = MaterialLoadResultWarnings.HasIgnoredFiles;
            }
            return ret;
        }

        /// <summary>
        /// Instantiates a new result object for a failed material load due to missing mandatory maps
        /// </summary>
        public static PbrMaterialLoadResult WithMissingMaps(
            IEnumerable<GLPbrTextureSlotType> missingMaps
            )
        {
            return new PbrMaterialLoadResult(missingMaps)
            {
                MissingMaps = missingMaps,
                Status = PbrMaterialLoadStatus.MissingMaps
            };
        }

        /// <summary>
        /// Leaves Warnings at None and MissingMaps empty. Only Status and Exception carry the
        /// failure.
        /// </summary>
        public static PbrMaterialLoadResult WithUnexpectedError(
            Exception exception
      )
        {
            return new PbrMaterialLoadResult
            {
                Status = PbrMaterialLoadStatus.UnexpectedError,
                Exception = exception
            };
        }

        /// <summary>
        /// Occurs when material file is not found into Material Directory Path
        /// </summary>
        public static readonly PbrMaterialLoadResult MaterialNotFound =
            new PbrMaterialLoadResult()
            {
                Status = PbrMaterialLoadStatus.MaterialNotFound
            };

        /// <summary>
        /// This is one shared instance handed to every caller. Its Status cannot be changed from
        /// outside, so the sharing holds.
        /// </summary>
        public static readonly PbrMaterialLoadResult WorkflowNotRecognized =
            new PbrMaterialLoadResult()
            {
                Status = PbrMaterialLoadStatus.WorkflowNotRecognized
            };
        #endregion //Factory methods

        #region Instance Properties
        /// <summary>
        /// Gets the <see cref="Status"/> of the material loading. 
        /// </summary>
        public PbrMaterialLoadStatus Status { get; protected set; }

        /// <summary>
        /// Gets the loaded material.
        /// </summary>
        public IGLPbrMaterial Material { get; protected set; }

        /// <summary>
        /// Gets the list missing maps. This collection is not null and is empty is there is no missing maps.
        /// </summary>
        public IEnumerable<GLPbrTextureSlotType> MissingMaps { get; protected set; }

        /// <summary>
        /// Gets the exception occured if material has not been loaded
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Gets the material warnings
        /// </summary>
        public MaterialLoadResultWarnings Warnings { get; private set; }

        /// <summary>
        /// Gets the file names that have been ingnored during the materil loading 
        /// </summary>
        public IEnumerable<FileName> IgnoredFileNames { get; private set; }


        /// <summary>
        /// Gets the flag that indicates if the material was successfully loaded
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                return this.Status == PbrMaterialLoadStatus.Successful;
            }
        }

        /// <summary>
        /// Gets the flag that indicates if a the material fail to be loaded
        /// </summary>
        public bool HasFailed
        {
            get
            {
                // This is true for every status other than Successful, including MaterialNotFound
                // and WorkflowNotRecognized, not only for exceptions.
                return !this.IsSuccessful;
            }
        }

        public bool HasWarnings
        {
            get
            {
                return this.Warnings.HasWarnings();
            }
        }

        #endregion //Instance Properties
    }
}
