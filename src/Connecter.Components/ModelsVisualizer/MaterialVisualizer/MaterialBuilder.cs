/*
 * Creates a PBR material prefilled with default textures for a given workflow. The
 * specular-glossiness variant gets default diffuse and glossiness maps, and the metallic-roughness
 * variant gets a default base color map, all taken from DefaultTexturesProvider.
 */
using Connecter.Components.ModelsVisualizer.PBR;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    using PbrTextureSlotType = Connecter.PbrTextureSlotType;
    internal static class MaterialBuilder
    {
        public static IGLPbrMaterial BuildMaterial(PbrWorkflowType workflowType)
        {
            IGLPbrMaterial result = null;

            // Only SpecularGlossiness is checked explicitly; every other workflow value falls
            // through to the metallic-roughness material.
            if(workflowType == PbrWorkflowType.SpecularGlossiness)
            {
                result = BuildSpecularGlossinesMaterial();
            }
            else
            {
                result = BuildMetallicRoughtnessMaterial();
            }

            return result;
        }

        private static IGLPbrMaterial BuildSpecularGlossinesMaterial()
        {
            GLPbrSpecularGlossinessMaterialBuilder builder = new GLPbrSpecularGlossinessMaterialBuilder(false);
            // Marks the material being built as owning the textures passed to the builder below.
            builder.WithOwnsTextures(true);
            builder.WithDiffuseMap(DefaultTexturesProvider.GetDefaultTexture(PbrTextureSlotType.Diffuse));
            builder.WithGlossinessMap(DefaultTexturesProvider.GetDefaultTexture(PbrTextureSlotType.Glossiness));
            IGLPbrMaterial result = builder.Build();

            return result;
        }

        private static IGLPbrMaterial BuildMetallicRoughtnessMaterial()
        {
            GLPbrMetallicRoughnessMaterialBuilder builder = new GLPbrMetallicRoughnessMaterialBuilder(false);
            builder.WithOwnsTextures(true);
            builder.WithBaseColorMap(DefaultTexturesProvider.GetDefaultTexture(PbrTextureSlotType.BaseColor));
            IGLPbrMaterial result = builder.Build();

            return result;
        }
    }
}
