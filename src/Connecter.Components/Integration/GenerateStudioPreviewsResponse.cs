/*
 * Result of studio preview generation: optional arrays of produced previews and of warnings.
 */
namespace Connecter.Components.Integration
{
	public class GenerateStudioPreviewsResponse
	{
		public Preview[]? Previews { get; set; }

		public Warning[]? Warnings { get; set; }
	}
}
