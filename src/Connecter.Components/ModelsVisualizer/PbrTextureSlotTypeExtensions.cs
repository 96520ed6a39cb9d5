/*
 * Converts PBR texture-slot and workflow values between the app's own enums, the OpenGL PBR
 * renderer's enums and the Substance file-format enum, and derives a workflow from a GL material.
 * Slot types convert by casting the underlying numeric value, so the paired enums must keep
 * matching member values. Workflow types convert through explicit switches that fall back to None.
 * The collection overloads build their arrays at once instead of deferring the work.
 */
namespace Connecter.Components.ModelsVisualizer
{
    using System;
    using System.Linq;
    using System.Collections.Generic;

    using Sybelio.OpenGL.PBR;
    using Sybelio.FileFormats.Substance;

    internal static class PbrTextureSlotTypeExtensions
    {
        public static GLPbrTextureSlotType ToGLPbrSlotType(this Connecter.PbrTextureSlotType type)
        {
            // A plain cast: the numeric value carries over unchanged, and a value with no
            // counterpart in the target enum passes through unnamed rather than throwing.
            return (GLPbrTextureSlotType)type;
        }

        public static IEnumerable<GLPbrTextureSlotType> ToGLPbrSlotTypes(this IEnumerable<Connecter.PbrTextureSlotType> types)
        {
            // ToArray enumerates the source once, right here, so later changes to the source
            // sequence are not seen by the result.
            return types.Select(t => t.ToGLPbrSlotType()).ToArray();
        }

        public static Connecter.PbrTextureSlotType ToPbrSlotType(this GLPbrTextureSlotType type)
        {
            // Same numeric cast as ToGLPbrSlotType in the opposite direction, under the same rule
            // that member values must match.
            return (Connecter.PbrTextureSlotType)type;
        }

        public static IEnumerable<Connecter.PbrTextureSlotType> ToPbrSlotTypes(this IEnumerable<GLPbrTextureSlotType> types)
        {
            return types.Select(t => t.ToPbrSlotType()).ToArray();
        }

        public static SBSWorkflowType ToSBSWorkflowType(this Connecter.PbrWorkflowType type)
        {
            switch (type)
            {
                case Connecter.PbrWorkflowType.MetallicRoughness:
                    return SBSWorkflowType.MetallicRoughness;
                case Connecter.PbrWorkflowType.SpecularGlossiness:
                    return SBSWorkflowType.SpecularGlossiness;
            }
            // Every other input, including PbrWorkflowType.None, ends up as SBSWorkflowType.None.
            return SBSWorkflowType.None;
        }

        /// <summary>
        /// Any other value maps to Connecter.PbrWorkflowType.None.
        /// </summary>
        public static Connecter.PbrWorkflowType ToPbrWorkflowType(this SBSWorkflowType type)
        {
            switch (type)
            {
                case SBSWorkflowType.MetallicRoughness:
                    return Connecter.PbrWorkflowType.MetallicRoughness;
                case SBSWorkflowType.SpecularGlossiness:
                    return Connecter.PbrWorkflowType.SpecularGlossiness;
            }
            return Connecter.PbrWorkflowType.None;
        }

        public static Connecter.PbrWorkflowType GetPbrWorkflowType(this IGLPbrMaterial material)
        {
            if (material.Type == GLPbrMaterialType.MetallicRoughness)
            {
                return Connecter.PbrWorkflowType.MetallicRoughness;
            }

            // Every material type other than MetallicRoughness is reported as SpecularGlossiness,
            // so this never returns None.
            return Connecter.PbrWorkflowType.SpecularGlossiness;
        }

        public static SBSWorkflowType GetSBSWorkflowType(this IGLPbrMaterial material)
        {
            if (material.Type == GLPbrMaterialType.MetallicRoughness)
            {
                return SBSWorkflowType.MetallicRoughness;
            }

            // As in GetPbrWorkflowType, any non-MetallicRoughness material falls to
            // SpecularGlossiness and never to None.
            return SBSWorkflowType.SpecularGlossiness;
        }
    }
}
