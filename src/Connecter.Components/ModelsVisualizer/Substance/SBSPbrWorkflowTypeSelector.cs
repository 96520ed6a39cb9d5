/*
 * Picks a PBR workflow from a Substance material's outputs. A BaseColor output means
 * metallic-roughness, and a Diffuse output means specular-glossiness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    internal static class SBSPbrWorkflowTypeSelector
    {
        /// <summary>
        /// BaseColor is checked first, so a material with both outputs gets MetallicRoughness. A
        /// material with neither gets None.
        /// </summary>
        public static SBSWorkflowType Select(SBSMaterialMetadata material)
        {
            if (material.Outputs.Any(o => o.Type == SBSOutputType.BaseColor))
            {
                return SBSWorkflowType.MetallicRoughness;
            }
            if (material.Outputs.Any(o => o.Type == SBSOutputType.Diffuse))
            {
                return SBSWorkflowType.SpecularGlossiness;
            }
            return SBSWorkflowType.None;
        }

        /// <summary>
        /// Unlike Select, returns every match in the same order, so the list has zero, one or two
        /// entries and never includes None.
        /// </summary>
        public static IReadOnlyList<SBSWorkflowType> GetAllSupportedTypes(SBSMaterialMetadata material)
        {
            var supportedTypes = new List<SBSWorkflowType>();
            if (material.Outputs.Any(o => o.Type == SBSOutputType.BaseColor))
            {
                supportedTypes.Add(SBSWorkflowType.MetallicRoughness);
            }
            if (material.Outputs.Any(o => o.Type == SBSOutputType.Diffuse))
            {
                supportedTypes.Add(SBSWorkflowType.SpecularGlossiness);
            }

            return supportedTypes;
        }
    }
}
