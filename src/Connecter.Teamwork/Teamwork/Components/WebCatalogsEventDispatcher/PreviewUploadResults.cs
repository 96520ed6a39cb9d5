using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Outcome of uploading an asset's native preview: uploaded (with its links), skipped (the
    /// asset type has no native preview, or it is empty) or failed.
    /// </summary>
    internal class NativePreviewUploadResult
    {
        public static NativePreviewUploadResult Successful(Guid assetGuid, ImageFileContentLinks contentLinks)
        {
            return new NativePreviewUploadResult(assetGuid, contentLinks, false, null, null);
        }

        public static NativePreviewUploadResult Skipped(Guid assetGuid)
        {
            return new NativePreviewUploadResult(assetGuid, null, true, null, null);
        }

        public static NativePreviewUploadResult Failed(Guid assetGuid, ErrorCode errorCode, Exception exception = null)
        {
            return new NativePreviewUploadResult(assetGuid, null, false, errorCode, exception);
        }

        public Guid AssetGuid { get; private set; }
        public ImageFileContentLinks ContentLinks { get; private set; }
        public bool WasSkipped { get; private set; }
        public bool HasFailed => mErrorCode.HasValue;
        public ErrorCode ErrorCode => mErrorCode ?? default(ErrorCode);
        public Exception Exception { get; private set; }

        private readonly ErrorCode? mErrorCode;

        private NativePreviewUploadResult(Guid assetGuid, ImageFileContentLinks contentLinks, bool wasSkipped, ErrorCode? errorCode, Exception exception)
        {
            AssetGuid = assetGuid;
            ContentLinks = contentLinks;
            WasSkipped = wasSkipped;
            mErrorCode = errorCode;
            Exception = exception;
        }
    }

    /// <summary>
    /// Outcome of uploading one custom preview of an asset.
    /// </summary>
    internal class CustomPreviewUploadResult
    {
        public static CustomPreviewUploadResult Successful(Guid assetGuid, ICustomImagePreview preview, ImageFileContentLinks contentLinks)
        {
            return new CustomPreviewUploadResult(assetGuid, preview, contentLinks, null, null);
        }

        public static CustomPreviewUploadResult Failed(Guid assetGuid, ICustomImagePreview preview, ErrorCode errorCode, Exception exception = null)
        {
            return new CustomPreviewUploadResult(assetGuid, preview, null, errorCode, exception);
        }

        public Guid AssetGuid { get; private set; }
        public ICustomImagePreview Preview { get; private set; }
        public ImageFileContentLinks ContentLinks { get; private set; }
        public bool HasFailed => mErrorCode.HasValue;
        public ErrorCode ErrorCode => mErrorCode ?? default(ErrorCode);
        public Exception Exception { get; private set; }

        private readonly ErrorCode? mErrorCode;

        private CustomPreviewUploadResult(Guid assetGuid, ICustomImagePreview preview, ImageFileContentLinks contentLinks, ErrorCode? errorCode, Exception exception)
        {
            AssetGuid = assetGuid;
            Preview = preview;
            ContentLinks = contentLinks;
            mErrorCode = errorCode;
            Exception = exception;
        }
    }

    /// <summary>
    /// Outcome of uploading all previews of one asset: its native preview and each custom one.
    /// </summary>
    internal struct ItemPreviewsUploadResult
    {
        public Guid AssetGuid { get; private set; }
        public NativePreviewUploadResult NativePreviewUploadResult { get; private set; }
        public IEnumerable<CustomPreviewUploadResult> CustomPreviewsUploadResults { get; private set; }

        public bool HasFailedUploads =>
            (NativePreviewUploadResult != null && NativePreviewUploadResult.HasFailed)
            || CustomPreviewsUploadResults.Any(r => r.HasFailed);

        public ItemPreviewsUploadResult(Guid assetGuid, NativePreviewUploadResult nativePreviewUploadResult, IEnumerable<CustomPreviewUploadResult> customPreviewsUploadResults)
        {
            AssetGuid = assetGuid;
            NativePreviewUploadResult = nativePreviewUploadResult;
            CustomPreviewsUploadResults = customPreviewsUploadResults ?? Enumerable.Empty<CustomPreviewUploadResult>();
        }

        /// <summary>
        /// The links of what was uploaded, for the catalog events.
        /// </summary>
        public ItemPreviewsData GetPreviewsData()
        {
            return ItemPreviewsDataFactory.FromUploadResult(this);
        }
    }

    /// <summary>
    /// The uploaded previews of an asset as the catalog events carry them.
    /// </summary>
    internal class ItemPreviewsData
    {
        public NativePreviewData NativePreviewData { get; private set; }
        public IEnumerable<CustomPreviewData> CustomPreviewDataList { get; private set; }

        public ItemPreviewsData(NativePreviewData nativePreviewData, IEnumerable<CustomPreviewData> customPreviewDataList)
        {
            NativePreviewData = nativePreviewData;
            CustomPreviewDataList = customPreviewDataList;
        }

        /// <summary>
        /// Only the native preview, with the given links, and no custom previews.
        /// </summary>
        public static ItemPreviewsData ForNativePreview(ImageFileContentLinks nativePreviewLinks)
        {
            return new ItemPreviewsData(new NativePreviewData(nativePreviewLinks), Enumerable.Empty<CustomPreviewData>());
        }
    }

    internal class NativePreviewData
    {
        /// <summary>
        /// No native preview was uploaded.
        /// </summary>
        public static readonly NativePreviewData None = new NativePreviewData(null);

        public ImageFileContentLinks ImageLinks { get; private set; }
        public bool HasImageLinks => !ImageLinks.IsNullOrNone();

        public NativePreviewData(ImageFileContentLinks imageLinks)
        {
            ImageLinks = imageLinks;
        }
    }

    internal class CustomPreviewData
    {
        public ICustomImagePreview Preview { get; private set; }
        public ImageFileContentLinks ImageLinks { get; private set; }

        public CustomPreviewData(ICustomImagePreview preview, ImageFileContentLinks imageLinks)
        {
            Preview = preview;
            ImageLinks = imageLinks;
        }
    }

    internal static class NativePreviewDataExtensions
    {
        /// <summary>
        /// True when there is native preview data with links to its images.
        /// </summary>
        public static bool IsNotNullOrNone(this NativePreviewData nativePreviewData)
        {
            return nativePreviewData != null && nativePreviewData.HasImageLinks;
        }
    }
}
