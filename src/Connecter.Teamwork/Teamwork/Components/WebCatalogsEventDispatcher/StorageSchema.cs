/*
 * Builds slash-separated storage paths for a web catalog asset's previews. It starts from a
 * per-asset root made of the catalog and asset GUIDs, adds a subfolder chosen by preview type, and
 * then derives thumbnail, full-size and metadata paths under that subfolder. GetAssetFolderPath
 * returns that same root, so every preview path lies under it.
 */
using System;

using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	static class StorageSchema
	{
		private const string WebCatalogRootFolderPathFormat = "/WebCatalogs/{0}";
		/// <summary>
		/// {0} is the catalog GUID and {1} is the asset GUID, giving
		/// /WebCatalogs/{catalog}/Previews/{asset}.
		/// </summary>
		private const string PreviewsRootPathFormat = WebCatalogRootFolderPathFormat + "/Previews/{1}";

		public static string GetAssetFolderPath(Guid webCatalogGuid, Guid assetGuid)
		{
			return GetAssetPreviewImagesRootPath(webCatalogGuid, assetGuid);
		}

		public static PreviewPaths GetPathsForPreview(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails)
		{
			string assetPreviewImagesRootPath = GetAssetPreviewImagesRootPath(webCatalogGuid, assetGuid);
			string imagesRootPath = GetImageRootPath(assetPreviewImagesRootPath, previewDetails);
			return CreatePreviewPaths(imagesRootPath);
		}

		private static string GetAssetPreviewImagesRootPath(Guid webCatalogGuid, Guid assetGuid)
		{
			return string.Format(PreviewsRootPathFormat, webCatalogGuid, assetGuid);
		}

		private static string GetImageRootPath(string imagesRootPath, ItemPreviewDetails previewDetails)
		{
			// Each custom preview gets its own folder named by its GUID, while a native preview
			// has one fixed folder. Any other type throws NotSupportedException.
			if (previewDetails.Type == ItemPreviewType.Custom)
			{
				return string.Format("{0}/CustomPreviews/{1}", imagesRootPath, previewDetails.Guid);
			}
			if (previewDetails.Type == ItemPreviewType.Native)
			{
				return string.Format("{0}/NativePreview", imagesRootPath);
			}
			throw new NotSupportedException("Preview type is not supported");
		}

		private static PreviewPaths CreatePreviewPaths(string previewsRootFolderPath)
		{
			return new PreviewPaths(
				previewsRootFolderPath,
				string.Format("{0}/thumbnail", previewsRootFolderPath),
				string.Format("{0}/fullsize", previewsRootFolderPath),
				string.Format("{0}/metadata.json", previewsRootFolderPath)
			);
		}
	}
}
