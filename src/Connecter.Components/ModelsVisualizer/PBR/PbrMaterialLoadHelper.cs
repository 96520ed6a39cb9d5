/*
 * Picks a PBR material builder for a workflow type. Two overloads cover the application's workflow
 * enum and the Substance one. MetallicRoughness gets the metallic-roughness builder, and every
 * other value falls back to specular-glossiness. The returned builder owns its textures.
 */
using Sybelio.FileFormats.Substance;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.PBR
{ 
    using PbrWorkflowType = Connecter.PbrWorkflowType;
    class PbrMaterialLoadHelper
    {
        public static IGLPbrMaterialBuilder CreateMaterialBuilderForWorkflow(PbrWorkflowType workflowType)
        {
            IGLPbrMaterialBuilder builder = null;
            if (workflowType == PbrWorkflowType.MetallicRoughness)
            {
                builder = new GLPbrMetallicRoughnessMaterialBuilder(false);
            }
            else
            {
                builder = new GLPbrSpecularGlossinessMaterialBuilder(false);
            }
            // Marks the textures handed to the builder as owned by it, so callers should not
            // dispose them separately.
            builder.WithOwnsTextures(true);
            return builder;
        }
        
        /// <summary>
        /// Same mapping as the overload above, for Substance workflow values.
        /// </summary>
        public static IGLPbrMaterialBuilder CreateMaterialBuilderForWorkflow(SBSWorkflowType workflowType)
        {
            IGLPbrMaterialBuilder builder = null;
            if (workflowType == SBSWorkflowType.MetallicRoughness)
            {
                builder = new GLPbrMetallicRoughnessMaterialBuilder(false);
            }
            else
            {
                builder = new GLPbrSpecularGlossinessMaterialBuilder(false);
            }
            builder.WithOwnsTextures(true);
            return builder;
        }
    }
}
