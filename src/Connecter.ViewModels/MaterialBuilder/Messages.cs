/*
 * Request objects for scene changes: loading geometry, removing the texture from a slot, and
 * loading a material at a given rendering quality, with the material message also carrying its
 * result back.
 */
using Connecter.Components.ModelsVisualizer;
using Connecter.IO;


namespace Connecter.ViewModels.MaterialBuilder
{
    class LoadGeometryMessage
    {
        public FilePath FilePath { get; private set; }

        public LoadGeometryMessage(FilePath filePath)
        {
            FilePath = filePath;
        }
    }

    class RemoveTexture
    {
        public IPbrTextureSlot Slot { get; private set; }

        public RemoveTexture(IPbrTextureSlot slot)
        {
            Slot = slot;
        }
    }

    class LoadMaterialMessage
    {
        public MaterialSource MaterialSource { get; private set; }

        public RenderingQuality RenderingQuality { get; private set; }

        /// <summary>
        /// Empty at construction and filled in by whoever consumes the message; LoadMaterialAsync
        /// reads it only after consumption completes.
        /// </summary>
        public LoadPbrMaterialFromSourceResult LoadMaterialResult { get; set; }

        public LoadMaterialMessage(MaterialSource materialSource, RenderingQuality renderingQuality)
        {
            MaterialSource = materialSource;
            RenderingQuality = renderingQuality;
        }
    }
}
