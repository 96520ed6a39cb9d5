/*
 * Describes the event raised when an asset leaves the catalog, and it carries only the asset's
 * guid. Create takes a guid string as given, and ForAsset reads the guid from an IBaseItem. The
 * envelope gets a fresh Guid and the type name "AssetUncatalogued".
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class AssetUncataloguedIntegrationEvent : IIntegrationEvent
    {
        /// <summary>
        /// For when only the guid string is at hand; the string goes into the payload unchanged,
        /// without parsing or checking.
        /// </summary>
        public static AssetUncataloguedIntegrationEvent Create(string guid)
        {
            return new AssetUncataloguedIntegrationEvent
            {
                Payload = new AssetUncataloguedIntegrationEventPayload
                {
                    Guid = guid
                }
            };
        }

        public static AssetUncataloguedIntegrationEvent ForAsset(IBaseItem asset)
        {
            return new AssetUncataloguedIntegrationEvent
            {
                Payload = AssetUncataloguedIntegrationEventPayload.ForAsset(asset)
            };
        }

        public string Guid { get; set; }

        public string Type
        {
            get { return "AssetUncatalogued"; }
        }

        public AssetUncataloguedIntegrationEventPayload Payload { get; set; }

        public AssetUncataloguedIntegrationEvent()
        {
            Guid = GuidGenerator.NewStringGuid(false);
        }
    }

    internal class AssetUncataloguedIntegrationEventPayload
    {
        public static AssetUncataloguedIntegrationEventPayload ForAsset(IBaseItem asset)
        {
            return new AssetUncataloguedIntegrationEventPayload
            {
                Guid = asset.Guid.ToString()
            };
        }

        public string Guid { get; set; }
    }
}
