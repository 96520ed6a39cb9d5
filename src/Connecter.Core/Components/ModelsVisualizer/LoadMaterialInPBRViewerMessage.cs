/*
 * Message carrying the material source to load in the PBR viewer.
 */
namespace Connecter.Components.ModelsVisualizer
{
    public class LoadMaterialInPBRViewerMessage : IMessage
    {
        public MaterialSource MaterialSource { get; private set; }

        public LoadMaterialInPBRViewerMessage(MaterialSource materialSource)
        {
            MaterialSource = materialSource;
        }
    }
}
