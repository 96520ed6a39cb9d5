/*
 * Holds an editable PBR material preview: a list of texture slots for the chosen workflow, each
 * optionally pointing to an image file, is turned into a GL material and handed to the base
 * class's rendering helper. Changing the workflow rebuilds the slot list. Any change to the
 * workflow or to a slot rebuilds the whole material and raises RequiresRefresh. The first scene
 * load goes through the LoadMaterial overrides, which build from the same slots. Rendering
 * settings are not saved on dispose, because false is passed to the base constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Sybelio.OpenGL;
using Sybelio.OpenGL.PBR;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    internal class MaterialBuilderSceneRenderer : PBRSceneRendererBase
    {
        /// <summary>
        /// Replaced as a whole by FillTextrueSlots, so file paths set before a workflow change are
        /// dropped along with the old slots.
        /// </summary>
        private IEnumerable<TextureSlot> mTextureSlots;

        public IEnumerable<IPbrMaterialSlot> TextureSlots => mTextureSlots;

        public PbrWorkflowType WorkflowType { get; private set; }

        public MaterialBuilderSceneRenderer(IModelVisualizerSettingsProvider settingsProvider, PbrRenderingQuality renderingQuality)
            : base(settingsProvider, renderingQuality, false)
        {
            // Slots are filled for the default value of WorkflowType until ChangeWorkflowType is
            // called.
            FillTextrueSlots();
        }

        public void ChangeWorkflowType(PbrWorkflowType workflowType)
        {
            WorkflowType = workflowType;            

            FillTextrueSlots();
            // The rebuilt material goes to the helper that LoadScene created.
            RebuildMaterial();
        }

        public void ChangeTexture(PbrTextureSlotType slotType, FilePath mapFilePath)
        {
            // A slot type that the current workflow does not list finds no slot, and the call then
            // does nothing.
            TextureSlot textureSlot = mTextureSlots.FirstOrDefault(s => s.SlotType == slotType);
            if (textureSlot != null)
            {
                textureSlot.MapFilePath = mapFilePath;
                RebuildMaterial();
            }            
        }

        private void FillTextrueSlots()
        {
            List<TextureSlot> slots = new List<TextureSlot>();

            foreach (GLPbrTextureSlotType slotType in GetSupportedSlots())
            {
                // Unknown entries in the supported list get no slot.
                if (slotType != GLPbrTextureSlotType.Unknown)
                {
                    slots.Add(new TextureSlot(slotType));
                }
            }

            mTextureSlots = slots.ToArray();
        }

        private GLPbrTextureSlotType[] GetSupportedSlots()
        {
            // Any workflow other than MetallicRoughness uses the specular-glossiness slot list.
            return (WorkflowType == PbrWorkflowType.MetallicRoughness)
                ? GLPbrMetallicRoughnessMaterial.SupportedSlots
                : GLPbrSpecularGlossinessMaterial.SupportedSlots;
        }

        protected override PbrMaterialLoadResult LoadMaterial(CancellationToken cancellation)
        {
            return PbrMaterialLoadResult.Successful(BuildMaterial());
        }

        protected override async Task<PbrMaterialLoadResult> LoadMaterialAsync(CancellationToken cancellation)
        {
            return LoadMaterial(cancellation);
        }

        private void RebuildMaterial()
        {
            IGLPbrMaterial pbrMaterial = BuildMaterial();

            mRenderingHelper.Material = pbrMaterial;

            RaiseRequiresRefresh();
        }

        private IGLPbrMaterial BuildMaterial()
        {
            // Any workflow other than SpecularGlossiness builds a metallic-roughness material.
            return (WorkflowType == PbrWorkflowType.SpecularGlossiness)
                ? BuildSpecularGlossinesMaterial()
                : BuildMetallicRoughtnessMaterial();
        }

        private IGLPbrMaterial BuildSpecularGlossinesMaterial()
        {
            GLPbrSpecularGlossinessMaterialBuilder builder = new GLPbrSpecularGlossinessMaterialBuilder(false);

            foreach (TextureSlot textureSlot in mTextureSlots)
            {
                // Slots without a file path are skipped, leaving that map out of the material.
                if (textureSlot.MapFilePath.IsNotNullOrEmpty())
                {
                    builder.WithMapFromFile(textureSlot.MapFilePath.FullPath, textureSlot.SlotType, true);
                }
            }

            // Without a diffuse file, the material gets a 256 by 256 gray texture, so the surface
            // still has a base color.
            if (!builder.HasMapForSlot(GLPbrTextureSlotType.Diffuse))
            {
                builder.WithDiffuseMap(GLTexture2DFactory.CreateGrayTexture(256, 256));
            }

            return builder.Build();
        }

        private IGLPbrMaterial BuildMetallicRoughtnessMaterial()
        {
            GLPbrMetallicRoughnessMaterialBuilder builder = new GLPbrMetallicRoughnessMaterialBuilder(false);

            foreach (TextureSlot textureSlot in mTextureSlots)
            {
                if (textureSlot.MapFilePath.IsNotNullOrEmpty())
                {
                    builder.WithMapFromFile(textureSlot.MapFilePath.FullPath, textureSlot.SlotType, true);
                }
            }

            // Same fallback as the specular path, applied to the base color slot.
            if (!builder.HasMapForSlot(GLPbrTextureSlotType.BaseColor))
            {
                builder.WithBaseColorMap(GLTexture2DFactory.CreateGrayTexture(256, 256));
            }

            return builder.Build();
        }
    }
}
