/*
 * Carries one option for loaded texture images: whether to flip them vertically.
 */
namespace Connecter.Components.ModelsVisualizer
{
	internal class TextureLoadOptions
	{
		public static TextureLoadOptions WithFlipImagesVertically()
		{
			return new TextureLoadOptions { FlipImagesVertically = true };
		}

		public bool FlipImagesVertically { get; set; }
	}
}
