/*
 * Tells whether a studio preview source is a URL or a file path.
 */
using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	public enum RenderingStudioPreviewSourceType
	{
		Url,
		FilePath
	}
}
