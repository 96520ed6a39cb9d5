/*
 * Shared message fields: asset path, description, categories and previews, with flags for removing
 * old entries and auto-hiding previews.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	public class AddUpdateMessageContentBase
	{
		public string? FileFullPath { get; set; }

		public string? Description { get; set; }

		public bool RemoveOldCategories { get; set; }

		public Category[]? Categories { get; set; }

		public bool RemoveOldPreviews { get; set; }

		public bool AutoHidePreviews { get; set; }

		public Preview[]? Previews { get; set; }
	}
}
