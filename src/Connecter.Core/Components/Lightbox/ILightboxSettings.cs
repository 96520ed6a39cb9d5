/*
 * Lightbox settings, holding only the image generation options.
 */
using Connecter.Model;

namespace Connecter.Components.Lightbox
{
	public interface ILightboxSettings
	{
		ImageGenerationOptions ImageGenerationOptions { get; }
	}
}
