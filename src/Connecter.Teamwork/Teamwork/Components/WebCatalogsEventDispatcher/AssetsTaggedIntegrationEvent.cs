/*
 * Describes the event raised when one tag is applied to a set of assets. Create turns each asset
 * guid string into an IntegrationEventAssetData, in the given order, and builds the payload with
 * the catalog guid and the tag guid. The envelope gets a fresh Guid and the type name
 * "AssetsTagged", and IntegrationEventAssetData is shared with the untagged event.
 */
using System;
using System.Linq;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class AssetsTaggedIntegrationEvent : IIntegrationEvent
    {
        public static AssetsTaggedIntegrationEvent Create(Guid webCatalogGuid, string tagGuid, string[] assetGuids)
        {
            return new AssetsTaggedIntegrationEvent
            {
                Payload = new AssetTaggedIntegrationEventPayload(webCatalogGuid.ToString(), tagGuid, assetGuids.Select(g => new IntegrationEventAssetData(g)).ToArray())
            };
        }

        public string Guid { get; set; }

        public string Type
        {
            get { return "AssetsTagged"; }
        }

        public AssetTaggedIntegrationEventPayload Payload { get; set; }

        public AssetsTaggedIntegrationEvent()
        {
            Guid = GuidGenerator.NewStringGuid(false);
        }
    }

    internal class AssetTaggedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string TagGuid { get; set; }
        public IntegrationEventAssetData[] Assets { get; set; }

        public AssetTaggedIntegrationEventPayload()
        {
        }

        public AssetTaggedIntegrationEventPayload(string webCatalogGuid, string tagGuid, IntegrationEventAssetData[] assets)
        {
            WebCatalogGuid = webCatalogGuid;
            TagGuid = tagGuid;
            Assets = assets;
        }
    }

    internal class IntegrationEventAssetData
    {
        public string Guid { get; set; }

        public IntegrationEventAssetData()
        {
        }

        public IntegrationEventAssetData(string guid)
        {
            Guid = guid;
        }
    }
}
