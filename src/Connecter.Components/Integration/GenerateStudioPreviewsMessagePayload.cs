/*
 * Groups the inputs of a studio preview request: the asset, studio and previews-directory full
 * paths, plus a Settings object.
 */
namespace Connecter.Components.Integration
{
	public class GenerateStudioPreviewsMessagePayload
	{
		/// <summary>
		/// Leaves every property null, Settings included, while the other constructor takes
		/// Settings as non-nullable.
		/// </summary>
		public GenerateStudioPreviewsMessagePayload()
		{ }

		public GenerateStudioPreviewsMessagePayload(string? assetFullPath, string? studioFullPath, string? previewsDirectoryFullPath, Settings settings)
		{
			AssetFullPath = assetFullPath;
			StudioFullPath = studioFullPath;
			PreviewsDirectoryFullPath = previewsDirectoryFullPath;
			Settings = settings;
		}

		public string? AssetFullPath { get; set; }

		public string? StudioFullPath { get; set; }

		public string? PreviewsDirectoryFullPath { get; set; }

		public Settings? Settings { get; set; }
	}
}
