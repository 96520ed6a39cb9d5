/*
 * Warning entry, as listed in GenerateStudioPreviewsResponse: a numeric code plus an optional
 * message.
 */
namespace Connecter.Components.Integration
{
	public class Warning
	{
		public int Code { get; set; }

		public string? Message { get; set; }
	}
}
