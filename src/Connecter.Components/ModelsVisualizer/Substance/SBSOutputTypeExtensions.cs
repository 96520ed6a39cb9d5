using System;
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.Substance
{
    internal static class SBSOutputTypeExtensions
    {
        /// <summary>
        /// The GL slot whose member name equals the output's name (case ignored, e.g. "basecolor"
        /// gives BaseColor); an output no GL slot is named after gives Unknown.
        /// </summary>
        public static GLPbrTextureSlotType ToGLPbrTextureSlotType(this SBSOutputType type)
        {
            GLPbrTextureSlotType slotType;
            return Enum.TryParse(type.Name, true, out slotType) && Enum.IsDefined(typeof(GLPbrTextureSlotType), slotType)
                ? slotType
                : GLPbrTextureSlotType.Unknown;
        }
    }
}
