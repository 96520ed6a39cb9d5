using System;
using System.Linq;
namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal static class PbrMaterialLoadResultExtensions
    {
        /// <summary>
        /// Maps a failed load status to the matching source result. Call it only for failures: a
        /// status without a case throws NotSupportedException.
        /// </summary>
        public static LoadPbrMaterialFromSourceResult CreateFailedLoadMaterialResult(this PbrMaterialLoadResult loadMaterialResult, MaterialSource materialSource)
        {
            switch (loadMaterialResult.Status)
            {
                case PbrMaterialLoadStatus.MissingMaps:
                    // Each missing map is cast one to one into a slot type, so both enums must
                    // keep the same numeric values.
                    return LoadPbrMaterialFromSourceResult.WithMissingMaps(materialSource, loadMaterialResult.MissingMaps.Select(t => (PbrTextureSlotType)t).ToArray());
                case PbrMaterialLoadStatus.MaterialNotFound:
                    return LoadPbrMaterialFromSourceResult.MaterialNotFound(materialSource);
                case PbrMaterialLoadStatus.WorkflowNotRecognized:
                    return LoadPbrMaterialFromSourceResult.WorkflowNotRecognized(materialSource);
                case PbrMaterialLoadStatus.UnexpectedError:
                    return LoadPbrMaterialFromSourceResult.WithUnexpectedError(materialSource, loadMaterialResult.Exception);

                default:
                    throw new NotSupportedException("Status not supported");
            }
        }
    }
}
