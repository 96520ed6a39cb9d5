/*
 * Describes the outcome of loading a PBR material from a material source as one object with no
 * public setters, built only through its static factories. Each factory passes a status to the
 * private constructor, which fills every collection with an empty sequence and sets Warnings to
 * None. The factory then sets only what its case needs: texture slots and ignored files for
 * success, the missing maps, or an exception. Callers test IsSuccessful or HasFailed, then read
 * the member that belongs to that status.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer
{
    public class LoadPbrMaterialFromSourceResult
    {
        public static LoadPbrMaterialFromSourceResult Successful(MaterialSource materialSource, IEnumerable<PbrTextureSlotSource> textureSources, IEnumerable<FileName> ignoredFileNames)
        {
            var result = new LoadPbrMaterialFromSourceResult(materialSource, PbrMaterialLoadStatus.Successful);
            {
                result.TextureSlotSources = textureSources;
                result.IgnoredFileNames = ignoredFileNames;
            };
            // Warnings changes only when at least one file was ignored; an empty list keeps the
            // None set by the constructor. Enumerable.Any throws ArgumentNullException on a null
            // sequence, so callers must pass an empty sequence rather than null.
            if (ignoredFileNames.Any())
            {
                result.Warnings = MaterialLoadResultWarnings.HasIgnoredFiles;
            }
            return result;
        }

        public static LoadPbrMaterialFromSourceResult WithMissingMaps(MaterialSource materialSource, IEnumerable<PbrTextureSlotType> missingMaps)
        {
            return new LoadPbrMaterialFromSourceResult(materialSource, PbrMaterialLoadStatus.MissingMaps)
            {
                MissingMaps = missingMaps
            };
        }

        public static LoadPbrMaterialFromSourceResult WithUnexpectedError(MaterialSource materialSource, System.Exception exception)
        {
            return new LoadPbrMaterialFromSourceResult(materialSource, PbrMaterialLoadStatus.UnexpectedError)
            {
                Exception = exception
            };
        }

        public static LoadPbrMaterialFromSourceResult MaterialNotFound(MaterialSource materialSource)
        {
            return new LoadPbrMaterialFromSourceResult(materialSource, PbrMaterialLoadStatus.MaterialNotFound);
        }

        public static LoadPbrMaterialFromSourceResult WorkflowNotRecognized(MaterialSource materialSource)
        {
            return new LoadPbrMaterialFromSourceResult(materialSource, PbrMaterialLoadStatus.WorkflowNotRecognized);
        }

        /// <summary>
        /// HasFailed is the plain negation, so any status other than Successful counts as failed,
        /// including MissingMaps, UnexpectedError, MaterialNotFound and WorkflowNotRecognized.
        /// </summary>
        public bool IsSuccessful { get { return Status == PbrMaterialLoadStatus.Successful; } }
        public bool HasFailed { get { return !IsSuccessful; } }
        public bool HasWarnings { get { return Warnings.HasWarnings(); } }
        public System.Exception Exception { get; private set; }

        public PbrMaterialLoadStatus Status { get; protected set; }
        public IEnumerable<PbrTextureSlotType> MissingMaps { get; protected set; }
        public IEnumerable<PbrTextureSlotSource> TextureSlotSources { get; private set; }
        public MaterialLoadResultWarnings Warnings { get; private set; }
        public IEnumerable<FileName> IgnoredFileNames { get; private set; }
        public MaterialSource MaterialSource { get; private set; }

        /// <summary>
        /// Failure results can be enumerated without null checks because of these empty defaults;
        /// Exception is set only by WithUnexpectedError and is otherwise null.
        /// </summary>
        private LoadPbrMaterialFromSourceResult(MaterialSource materialSource, PbrMaterialLoadStatus status)
        {
            this.MaterialSource = materialSource;
            this.Warnings = MaterialLoadResultWarnings.None;
            this.MissingMaps = Enumerable.Empty<PbrTextureSlotType>();
            this.TextureSlotSources = Enumerable.Empty<PbrTextureSlotSource>();
            this.IgnoredFileNames = Enumerable.Empty<FileName>();
            this.Status = status;
        }
    }
}
