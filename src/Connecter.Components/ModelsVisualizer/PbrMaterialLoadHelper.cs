/*
 * Picks a material builder for an SBS workflow and converts SBS output types into texture slot
 * types. MetallicRoughness gets the metallic/roughness builder and any other workflow gets the
 * specular/glossiness one; either way the builder is set to own its textures.
 */
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PbrMaterialLoadHelper
    {
        public static IGLPbrMaterialBuilder CreateMaterialBuilderForWorkflow(SBSWorkflowType workflowType)
        {
            IGLPbrMaterialBuilder materialBuilder = null;
            if (workflowType == SBSWorkflowType.MetallicRoughness)
                materialBuilder = new GLPbrMetallicRoughnessMaterialBuilder(false);
            else
                materialBuilder = new GLPbrSpecularGlossinessMaterialBuilder(false);
            materialBuilder.WithOwnsTextures(true);
            return materialBuilder;
        }

        public static GLPbrTextureSlotType ConvertOutputTypeToTextureSlotType(SBSOutputType type)
        {
            // The cast keeps the numeric value, so it relies on both enums numbering their
            // matching members alike.
            return (GLPbrTextureSlotType)type;
        }
    }
}
