/*
 * Mirrors the tagged event for removing one tag from a set of assets. Create maps each asset guid
 * string, in order, to an IntegrationEventAssetData and stores it with the catalog and tag guids.
 * The envelope gets a fresh Guid and the type name "AssetsUntagged".
 */
using System;
using System.Linq;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class AssetsUntaggedIntegrationEvent : IIntegrationEvent
    {
        public static AssetsUntaggedIntegrationEvent Create(Guid webCatalogGuid, string tagGuid, string[] assetGuids)
        {
            return new AssetsUntaggedIntegrationEvent
            {
                Payload = new AssetsUntaggedIntegrationEventPayload(webCatalogGuid.ToString(), tagGuid, assetGuids.Select(g => new IntegrationEventAssetData(g)).ToArray())
            };
        }

        public string Guid { get; set; }

        public string Type
        {
            get { return "AssetsUntagged"; }
        }

        public AssetsUntaggedIntegrationEventPayload Payload { get; set; }

        public AssetsUntaggedIntegrationEvent()
        {
            Guid = GuidGenerator.NewStringGuid(false);
        }
    }

    internal class AssetsUntaggedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string TagGuid { get; set; }
        public IntegrationEventAssetData[] Assets { get; set; }

        /// <summary>
        /// Besides the filling constructor, this parameterless one leaves every field null, so the
        /// payload can also be built by setting properties.
        /// </summary>
        public AssetsUntaggedIntegrationEventPayload()
        {
        }

        public AssetsUntaggedIntegrationEventPayload(string webCatalogGuid, string tagGuid,
            IntegrationEventAssetData[] assets)
        {
            WebCatalogGuid = webCatalogGuid;
            TagGuid = tagGuid;
            Assets = assets;
        }
    }
}
