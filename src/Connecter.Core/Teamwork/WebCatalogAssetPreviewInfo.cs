using System;

namespace Connecter.Teamwork
{
	/// <summary>
	/// Asset preview information for the web editor in catalog
	/// </summary>
	public class WebCatalogAssetPreviewInfo
	{
		// Asset global id
		public Guid Guid { get; set; }
		/// <summary>
		/// Compared with "Native" in an exact, case-sensitive comparison.
		/// </summary>
		public string Type { get; set; }
		/// <summary>
		/// Position of this preview among the previews of the asset.
		/// </summary>
		public int Index { get; set; }
		// Url to thumbnail image
		public string ThumbnailImageLink { get; set; }
		// Url to fullsize image
		public string FullsizeImageLink { get; set; }

		/// <summary>
		/// True only for the exact string "Native". A null type gives false.
		/// </summary>
		public bool IsNativePreview { get { return Type == "Native"; } }
	}
}
