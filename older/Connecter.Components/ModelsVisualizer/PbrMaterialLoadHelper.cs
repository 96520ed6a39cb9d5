/*
 * Picks a material builder from a workflow type and maps output types onto texture slots.
 */
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;

namespace Connecter.Model.ModelsVisualizer
{
    class PbrMaterialLoadHelper
    {
        /// <summary>
        /// MetallicRoughness gets the metallic-roughness builder. Every other workflow gets the
        /// specular-glossiness builder. Both are set to own their textures.
        /// </summary>
        public static IGLPbrMaterialBuilder CreateMaterialBuilderForWorkflow(SBSWorkflowType workflowType)
        {
            IGLPbrMaterialBuilder materialBuilder = null;
            if (workflowType == SBSWorkflowType.MetallicRoughness)
            {
                materialBuilder = new GLPbrMetallicRoughnessMaterialBuilder(false);
            }
            else
            {
                materialBuilder = new GLPbrSpecularGlossinessMaterialBuilder(false);
            }
            materialBuilder.WithOwnsTextures(true);
            return materialBuilder;
        }

        /// <summary>
        /// A plain numeric cast, so the two enums must keep matching underlying values.
        /// </summary>
        public static GLPbrTextureSlotType ConvertOutputTypeToTextureSlotType(SBSOutputType type)
        {
            return (GLPbrTextureSlotType)type;
        }
    }
}
