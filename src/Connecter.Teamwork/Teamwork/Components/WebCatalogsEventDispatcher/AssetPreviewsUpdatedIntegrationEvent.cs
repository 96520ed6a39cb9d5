/*
 * An integration event that reports new previews for one asset of a web catalog. The factory wraps
 * both GUIDs as strings in the payload, the constructor gives each event its own string Guid, and
 * Type is always "AssetPreviewsUpdated".
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   using System;

   internal class AssetPreviewsUpdatedIntegrationEvent : IIntegrationEvent
   {
      /// <summary>
      /// Guid.ToString() uses the default hyphenated "D" format for both identifiers.
      /// </summary>
      public static AssetPreviewsUpdatedIntegrationEvent ForAsset(Guid webCatalogGuid, Guid assetGuid, IntegrationEventPreviewData[] previewsDataList)
      {
         return new AssetPreviewsUpdatedIntegrationEvent
         {
            Payload = new AssetPreviewsUpdatedIntegrationEventPayload(webCatalogGuid.ToString(), assetGuid.ToString(), previewsDataList)
         };
      }

      public string Guid { get; set; }

      public string Type
      {
         get { return "AssetPreviewsUpdated"; }
      }

      public AssetPreviewsUpdatedIntegrationEventPayload Payload { get; set; }


      public AssetPreviewsUpdatedIntegrationEvent()
      {
         Guid = GuidGenerator.NewStringGuid(false);
      }
   }
}
