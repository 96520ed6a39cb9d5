/*
 * Turns preview upload results into error records keyed by entity kind and id. Native previews are
 * reported as "AssetNativePreview" under the asset's id, and custom previews as
 * "AssetCustomPreview" under the preview's own id. The single-result overloads convert whatever
 * result they are given, while the aggregate overload keeps only the failed uploads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	internal static class ErrorInfoFactory
	{
		public static ErrorInfo GetErrorsFromUploadResult(NativePreviewUploadResult uploadResult)
		{
			return ErrorInfo.ForEntityWithType(
				"AssetNativePreview",
				uploadResult.AssetGuid.ToString(),
				uploadResult.ErrorCode,
				uploadResult.Exception);
		}

		public static ErrorInfo GetErrorsFromUploadResult(CustomPreviewUploadResult uploadResult)
		{
			return ErrorInfo.ForEntity(
				"AssetCustomPreview",
				uploadResult.Preview.Guid.ToString(),
				uploadResult.ErrorCode,
				uploadResult.Exception);
		}

		public static IEnumerable<ErrorInfo> GetErrorsFromUploadResult(ItemPreviewsUploadResult uploadResult)
		{
			List<ErrorInfo> result = new List<ErrorInfo>();

			// A null native result is skipped rather than reported.
			if ((uploadResult.NativePreviewUploadResult != null) && uploadResult.NativePreviewUploadResult.HasFailed)
			{
				result.Add(ErrorInfo.ForEntityWithType("AssetNativePreview",
					uploadResult.AssetGuid.ToString(),
					uploadResult.NativePreviewUploadResult.ErrorCode,
					uploadResult.NativePreviewUploadResult.Exception));
			}

			// The custom result collection must not be null, because Where is called on it
			// directly. For example, three custom results with one failure add one error.
			IEnumerable<CustomPreviewUploadResult> failedCustomPreviewsUploaded = uploadResult.CustomPreviewsUploadResults
				.Where(r => r.HasFailed);

			foreach (CustomPreviewUploadResult customPreviewResult in failedCustomPreviewsUploaded)
			{
				result.Add(ErrorInfo.ForEntity("AssetCustomPreview",
					customPreviewResult.Preview.Guid.ToString(),
					customPreviewResult.ErrorCode,
					customPreviewResult.Exception));
			}

			return result;
		}
	}
}
