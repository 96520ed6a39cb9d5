/*
 * Turns a failed PbrMaterialLoadResult into a LoadPbrMaterialFromSourceResult tied to the material
 * source, with one case per failure status.
 */
using System;
using System.Linq;
namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal static class PbrMaterialLoadResultExtensions
    {
        public static LoadPbrMaterialFromSourceResult CreateFailedLoadMaterialResult(this PbrMaterialLoadResult loadMaterialResult, MaterialSource materialSource)
        {
            switch (loadMaterialResult.Status)
            {
                case PbrMaterialLoadStatus.MissingMaps:
                    // Each missing map goes through Connecter.PbrTextureSlotType (same order as the
                    // GL set) and on to the visualizer slot type by name.
                    return LoadPbrMaterialFromSourceResult.WithMissingMaps(materialSource, loadMaterialResult.MissingMaps.Select(t => t.ToPbrSlotType().ToModelsVisualizerType()).ToArray());
                case PbrMaterialLoadStatus.MaterialNotFound:
                    return LoadPbrMaterialFromSourceResult.MaterialNotFound(materialSource);
                case PbrMaterialLoadStatus.WorkflowNotRecognized:
                    return LoadPbrMaterialFromSourceResult.WorkflowNotRecognized(materialSource);
                case PbrMaterialLoadStatus.UnexpectedError:
                    // The captured exception is passed on so callers can report the cause.
                    return LoadPbrMaterialFromSourceResult.WithUnexpectedError(materialSource, loadMaterialResult.Exception);

                // Any other status, including a successful one, throws. Call this only on failed
                // results.
                default:
                    throw new NotSupportedException("Status not supported");
            }
        }
    }
}
