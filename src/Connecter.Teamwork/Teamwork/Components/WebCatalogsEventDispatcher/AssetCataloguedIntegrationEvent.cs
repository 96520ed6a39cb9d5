/*
 * Describes the integration event raised when an asset is catalogued: an envelope with its own
 * Guid and the fixed type name "AssetCatalogued", plus a payload of string and array fields that
 * the factory fills from the asset, its type and its previews.
 */
using System;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class AssetCataloguedIntegrationEvent : IIntegrationEvent
    {
        public string Guid { get; set; }

        public string Type
        {
            get { return "AssetCatalogued"; }
        }

        public AssetCataloguedIntegrationEventPayload Payload { get; set; }

        public AssetCataloguedIntegrationEvent()
        {
            // Each new instance gets a new Guid, so two events built for the same asset still
            // carry different ids.
            Guid = GuidGenerator.NewStringGuid(false);
        }
    }

    internal class AssetCataloguedIntegrationEventPayload
    {
        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }
        public string Type { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public string Description { get; set; }
        public IntegrationEventTagData[] Tags { get; set; }
        public IntegrationEventPreviewData[] Previews { get; set; }
    }
}
