/*
 * Holds material loading options. FlipImagesVertically is stored on the nested TextureLoadOptions,
 * not on this object.
 */
namespace Connecter.Components.ModelsVisualizer
{
    internal partial class MaterialLoadOptions
    {
        public static MaterialLoadOptions WithFlipImagesVertically()
        {
            return new MaterialLoadOptions { FlipImagesVertically = true };
        }

        public bool LoadTexturesIntoSlots { get; set; }

        public bool FlipImagesVertically
        {
            // Depends on the constructor having created TextureLoadOptions; if it is set to null,
            // this property throws.
            get { return TextureLoadOptions.FlipImagesVertically; }
            set { TextureLoadOptions.FlipImagesVertically = value; }
        }

        public TextureLoadOptions TextureLoadOptions { get; set; }

        public MaterialLoadOptions()
        {
            TextureLoadOptions = new TextureLoadOptions();
        }
    }
}
