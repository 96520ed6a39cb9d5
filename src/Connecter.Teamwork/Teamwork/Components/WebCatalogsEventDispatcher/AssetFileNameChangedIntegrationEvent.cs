/*
 * Describes the event raised when an asset's file name changes. The envelope gets a fresh Guid and
 * the type name "AssetFileNameChanged", and the static ForAsset factories on the envelope and the
 * payload turn the catalog guid, the asset guid and the new FileName into strings.
 */
using System;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class AssetFileNameChangedIntegrationEvent : IIntegrationEvent
    {
        /// <summary>
        /// Fills the payload in one step; the envelope's own Guid still comes from the constructor.
        /// </summary>
        public static AssetFileNameChangedIntegrationEvent ForAsset(Guid webCatalogGuid, Guid assetGuid, FileName fileName)
        {
            return new AssetFileNameChangedIntegrationEvent
            {
                Payload = AssetFileNameChangedIntegrationEventPayload.ForAsset(webCatalogGuid, assetGuid, fileName)
            };
        }

        public string Guid { get; set; }

        public string Type
        {
            get { return "AssetFileNameChanged"; }
        }

        public AssetFileNameChangedIntegrationEventPayload Payload { get; set; }

        public AssetFileNameChangedIntegrationEvent()
        {
            Guid = GuidGenerator.NewStringGuid(false);
        }
    }

    internal class AssetFileNameChangedIntegrationEventPayload
    {
        public static AssetFileNameChangedIntegrationEventPayload ForAsset(Guid webCatalogGuid, Guid assetGuid, FileName fileName)
        {
            return new AssetFileNameChangedIntegrationEventPayload
            {
                WebCatalogGuid = webCatalogGuid.ToString(),
                Guid = assetGuid.ToString(),
                NewFileName = fileName.Value
            };
        }

        public string WebCatalogGuid { get; set; }
        public string Guid { get; set; }
        public string NewFileName { get; set; }
    }
}
