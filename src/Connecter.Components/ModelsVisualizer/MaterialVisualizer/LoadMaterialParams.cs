/*
 * Holds the material source, load options and rendering quality given to the constructor; the
 * private setters keep them fixed once the object is built.
 */
namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    internal class LoadMaterialParams
    {
        public MaterialSource MaterialSource { get; private set; }

        public MaterialLoadOptions LoadOptions { get;  private set; }

        public RenderingQuality RenderingQuality { get; private set; }

        public LoadMaterialParams(
            MaterialSource materialSource,
            MaterialLoadOptions loadOptions,
            RenderingQuality renderingQuality)
        {
            this.LoadOptions = loadOptions;
            this.MaterialSource = materialSource;
            this.RenderingQuality = renderingQuality;
        }
    }
}
