/*
 * Builds AssetCataloguedIntegrationEvent instances from an asset, its item type and its preview
 * data. ForAsset wraps the payload made by CreatePayload, which copies the asset's guid, name
 * without extension, lower-cased extension, description, type name, tag guids and previews.
 * GetPreviews lists the custom previews first and then appends the native preview, when there is
 * one, at the next free index.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal static class AssetCataloguedIntegrationEventFactory
    {
        public static AssetCataloguedIntegrationEvent ForAsset(System.Guid webCatalogGuid, IBaseItem asset, ItemType assetType, ItemPreviewsData assetPreviewsData)
        {
            return new AssetCataloguedIntegrationEvent
            {
                Payload = CreatePayload(webCatalogGuid, asset, assetType, assetPreviewsData)
            };
        }

        private static AssetCataloguedIntegrationEventPayload CreatePayload(System.Guid webCatalogGuid,
            IBaseItem asset, ItemType assetType, ItemPreviewsData itemPreviewsData)
        {
            return new AssetCataloguedIntegrationEventPayload
            {
                WebCatalogGuid = webCatalogGuid.ToString(),
                Guid = asset.Guid.ToString(),
                FileName = asset.FileName.NameWithoutExtension,
                Extension = asset.Extension.Value.ToLower(),
                Description = (StringUtil.IsNullOrEmpty(asset.Description)) ? string.Empty : asset.Description,
                Type = assetType.TypeName,
                Tags = asset.GetTags().Select(t => IntegrationEventTagData.ForTag(t)).ToArray(),
                Previews = GetPreviews(asset.FilePath, itemPreviewsData),
            };
        }

        private static IntegrationEventPreviewData[] GetPreviews(FilePath assetFilePath, ItemPreviewsData itemPreviewsData)
        {
            List<IntegrationEventPreviewData> result = new List<IntegrationEventPreviewData>();

            var nativePreviewData = itemPreviewsData.NativePreviewData;
            var customPreviewsDataList = itemPreviewsData.CustomPreviewDataList;

            // Custom previews come first; ForCustomPreviews sorts them by Index and throws if any
            // of them lacks image links.
            result.AddRange(IntegrationEventPreviewData.ForCustomPreviews(customPreviewsDataList));

            if (nativePreviewData.IsNotNullOrNone())
            {
                // The native index is one past the highest custom index, not past the count.
                // Custom indexes 0, 1 and 4 give the native preview index 5, and with no custom
                // previews it gets 0.
                int nativePreviewIndex = (customPreviewsDataList.Any())
                    ? customPreviewsDataList.Max(d => d.Preview.Index) + 1
                    : 0;

                result.Add(IntegrationEventPreviewData.ForNativePreview(assetFilePath, nativePreviewData,
                    nativePreviewIndex));
            }

            return result.ToArray();
        }
    }
}
