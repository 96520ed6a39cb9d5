/*
 * Builds an event that reports a new description for one asset in a web catalog. The static
 * ForAsset factory wraps a payload made by the payload's own ForAsset, which turns both Guid
 * arguments into strings. Each event gets an identifier when it is constructed and reports a fixed
 * type name.
 */
using System;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher {
       class AssetDescriptionChangedIntegrationEvent : IIntegrationEvent{
			
		public static AssetDescriptionChangedIntegrationEvent ForAsset(Guid webCatalogGuid, Guid assetGuid, string newDescription) {
            return new AssetDescriptionChangedIntegrationEvent() {
                Payload = AssetDescriptionChangedIntegrationEventPayload.ForAsset(webCatalogGuid, assetGuid, newDescription)
            };
        }

        public AssetDescriptionChangedIntegrationEvent() {
            // Set in the constructor, so events made through ForAsset and events made by plain
            // construction both carry an identifier; the public setter can still replace it.
            Guid = GuidGenerator.NewStringGuid(false);
        }
			
		
		public string Guid { get; set; }

        /// <summary>
        /// Computed from a literal and has no setter, so every instance reports the same name.
        /// </summary>
        public string Type { get { return "AssetDescriptionChanged"; } }
		
		public AssetDescriptionChangedIntegrationEventPayload Payload { get; set; }
		
	}
	
	internal class AssetDescriptionChangedIntegrationEventPayload { 

        public static AssetDescriptionChangedIntegrationEventPayload ForAsset(Guid webCatalogGuid, Guid assetGuid, string newDescription) {
            return new AssetDescriptionChangedIntegrationEventPayload() {
                WebCatalogGuid = webCatalogGuid.ToString(),
                Guid = assetGuid.ToString(),
                NewDescription = newDescription
            };
        }

		public string WebCatalogGuid { get; set; }
		
		public string Guid { get; set; }

        public string NewDescription { get; set; }
        
    }
}
