namespace Connecter.Components.ModelsVisualizer
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using Sybelio.OpenGL.PBR;
    using Sybelio.FileFormats.Substance;

    internal static class PbrTextureSlotTypeExtensions
    {
        /// <summary>
        /// A plain cast, so both enums must keep the same numeric values. A value with no match in
        /// the target enum is passed through as its number, not rejected.
        /// </summary>
        public static GLPbrTextureSlotType ToGLPbrSlotType(this PbrTextureSlotType type)
        {
            return (GLPbrTextureSlotType)type;
        }

        public static IEnumerable<GLPbrTextureSlotType> ToGLPbrSlotTypes(this IEnumerable<PbrTextureSlotType> types)
        {
            // ToArray makes the result a snapshot instead of a query that reruns on each
            // enumeration.
            return types.Select(t => t.ToGLPbrSlotType()).ToArray();
        }

        public static PbrTextureSlotType ToPbrSlotType(this GLPbrTextureSlotType type)
        {
            return (PbrTextureSlotType)type;
        }

        /// <summary>
        /// Same snapshot behaviour as ToGLPbrSlotTypes.
        /// </summary>
        public static IEnumerable<PbrTextureSlotType> ToPbrSlotTypes(this IEnumerable<GLPbrTextureSlotType> types)
        {
            return types.Select(t => t.ToPbrSlotType()).ToArray();
        }

        /// <summary>
        /// Any other value, including None, maps to SBSWorkflowType.None.
        /// </summary>
        public static SBSWorkflowType ToSBSWorkflowType(this PbrWorkflowType type)
        {
            switch (type)
            {
                case PbrWorkflowType.MetallicRoughness:
                    return SBSWorkflowType.MetalRough;
                case PbrWorkflowType.SpecularGlossiness:
                    return SBSWorkflowType.SpecularGloss;
            }
            return SBSWorkflowType.None;
        }

        /// <summary>
        /// Any other value maps to PbrWorkflowType.None.
        /// </summary>
        public static PbrWorkflowType ToPbrWorkflowType(this SBSWorkflowType type)
        {
            switch (type)
            {
                case SBSWorkflowType.MetalRough:
                    return PbrWorkflowType.MetallicRoughness;
                case SBSWorkflowType.SpecularGloss:
                    return PbrWorkflowType.SpecularGlossiness;
            }
            return PbrWorkflowType.None;
        }

        /// <summary>
        /// Only Standard counts as metal/rough. Every other material type is treated as
        /// specular/gloss.
        /// </summary>
        public static PbrWorkflowType GetPbrWorkflowType(this IGLPbrMaterial material)
        {
            if (material.Type == GLPbrMaterialType.Standard)
            {
                return PbrWorkflowType.MetallicRoughness;
            }

            return PbrWorkflowType.SpecularGlossiness;
        }

        public static SBSWorkflowType GetSBSWorkflowType(this IGLPbrMaterial material)
        {
            if (material.Type == GLPbrMaterialType.Standard)
            {
                return SBSWorkflowType.MetalRough;
            }

            return SBSWorkflowType.SpecularGloss;
        }
    }
}
