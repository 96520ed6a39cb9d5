/*
 * Turns preview data into the preview entries sent with catalogued assets. The abstract base holds
 * the file name, the index and both image links. ForCustomPreview and ForNativePreview fill the
 * Custom and Native subclasses, and each refuses data without image links. ForCustomPreviews
 * converts a whole list sorted by index, Type tells the two kinds apart, and only custom entries
 * carry their own Guid.
 */
using System;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal abstract class IntegrationEventPreviewData
    {
        public abstract string Type { get; }

        public static IntegrationEventPreviewData ForCustomPreview(CustomPreviewData customPreviewData)
        {
            // When IsNullOrNone reports the image links as missing, the whole conversion stops
            // with an ArgumentException instead of skipping this one preview.
            if (customPreviewData.ImageLinks.IsNullOrNone())
            {
                throw new ArgumentException("ImageLinks cannot be null or empty");
            }

            var customPreview = customPreviewData.Preview;
            return new IntegrationEventCustomPreviewData
            {
                Guid = customPreview.Guid.ToString(),
                FileName = customPreview.FilePath.FileName.Value,
                Index = customPreview.Index,
                ThumbnailImageLink = customPreviewData.ImageLinks.ThumbnailImageLink,
                FullsizeImageLink = customPreviewData.ImageLinks.FullSizeImageLink
            };
        }

        public static IntegrationEventPreviewData ForNativePreview(FilePath assetFilePath, NativePreviewData nativePreviewData, int index)
        {
            if (nativePreviewData.ImageLinks.IsNullOrNone())
            {
                throw new ArgumentException("ImageLinks cannot be null or empty");
            }

            // A native preview has no Guid of its own: its file name is the asset's, and its index
            // comes from the caller.
            return new IntegrationEventNativePreviewData
            {
                FileName = assetFilePath.FileName.Value,
                Index = index,
                ThumbnailImageLink = nativePreviewData.ImageLinks.ThumbnailImageLink,
                FullsizeImageLink = nativePreviewData.ImageLinks.FullSizeImageLink
            };
        }

        public static IntegrationEventPreviewData[] ForCustomPreviews(System.Collections.Generic.IEnumerable<CustomPreviewData> customPreviewsDataList)
        {
            // Because the list is sorted by Index, the output order does not depend on the input
            // order; an empty list gives an empty array.
            return customPreviewsDataList
                .OrderBy(d => d.Preview.Index)
                .Select(d => ForCustomPreview(d))
                .ToArray();
        }

        public string FileName { get; set; }
        public int Index { get; set; }
        public string ThumbnailImageLink { get; set; }
        public string FullsizeImageLink { get; set; }
    }

    internal class IntegrationEventCustomPreviewData : IntegrationEventPreviewData
    {
        public string Guid { get; set; }

        public override string Type
        {
            get { return "Custom"; }
        }
    }

    internal class IntegrationEventNativePreviewData : IntegrationEventPreviewData
    {
        public override string Type
        {
            get { return "Native"; }
        }
    }
}
