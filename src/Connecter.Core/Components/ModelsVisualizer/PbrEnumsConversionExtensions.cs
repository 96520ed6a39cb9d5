using System;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Carries PBR workflow and slot values between the set the material builder's data hands out
    /// (Connecter.PbrWorkflowType / Connecter.PbrTextureSlotType) and the set IMaterialVisualizer
    /// and IPbrTextureSlot take (this namespace). The two enums list other members in another
    /// order, so a value is carried by its member name, never by its number.
    /// </summary>
    public static class PbrEnumsConversionExtensions
    {
        /// <summary>
        /// Connecter.PbrWorkflowType.None has no counterpart here and is refused.
        /// </summary>
        public static PbrWorkflowType ToModelsVisualizerType(this Connecter.PbrWorkflowType workflowType)
        {
            return (PbrWorkflowType)Enum.Parse(typeof(PbrWorkflowType), workflowType.ToString());
        }

        public static Connecter.PbrWorkflowType ToConnecterType(this PbrWorkflowType workflowType)
        {
            return (Connecter.PbrWorkflowType)Enum.Parse(typeof(Connecter.PbrWorkflowType), workflowType.ToString());
        }

        /// <summary>
        /// A slot the other set does not have (Emissive, MetallicRoughness, SpecularGlossiness) is
        /// Unknown there.
        /// </summary>
        public static PbrTextureSlotType ToModelsVisualizerType(this Connecter.PbrTextureSlotType slotType)
        {
            return ConvertByName(slotType, PbrTextureSlotType.Unknown);
        }

        /// <summary>
        /// A slot the other set does not have (Bump, Displacement, Depth) is Unknown there.
        /// </summary>
        public static Connecter.PbrTextureSlotType ToConnecterType(this PbrTextureSlotType slotType)
        {
            return ConvertByName(slotType, Connecter.PbrTextureSlotType.Unknown);
        }

        private static TTo ConvertByName<TTo>(Enum value, TTo missing) where TTo : struct
        {
            var name = value.ToString();
            return Enum.IsDefined(typeof(TTo), name) ? (TTo)Enum.Parse(typeof(TTo), name) : missing;
        }
    }
}
