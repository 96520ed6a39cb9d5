/*
 * Carries the catalog identifier, the asset identifier and its preview entries as the body of an
 * assets-previews-updated event; all values are stored exactly as given.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   using System;

   internal class AssetPreviewsUpdatedIntegrationEventPayload
   {
      public string WebCatalogGuid
      {
         get;
         set;
      }

      public string Guid
      {
         get;
         set;
      }

      public IntegrationEventPreviewData[] Previews
      {
         get;
         set;
      }

      /// <summary>
      /// Leaves WebCatalogGuid, Guid and Previews all null.
      /// </summary>
      public AssetPreviewsUpdatedIntegrationEventPayload()
      {
      }
      
      public AssetPreviewsUpdatedIntegrationEventPayload(string webCatalogGuid, string guid, IntegrationEventPreviewData[] previews)
      {
         WebCatalogGuid = webCatalogGuid;
         Guid = guid;
         Previews = previews;
      }
   }
}
