/*
 * Holds how far a previews sync has got: the last asset ID, the count of processed assets, and
 * which preview action is running. Both the default constructor and Reset start from
 * SyncChangedPreviewsOnly.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   internal class PreviewsSyncProgress
   {
      public long LastAssetID
      {
         get;
         set;
      }

      public long ProcessedAssetsCount
      {
         get;
         set;
      }

      public ProgressPreviewsAction Action
      {
         get;
         set;
      }

      public PreviewsSyncProgress()
      {
         Action = ProgressPreviewsAction.SyncChangedPreviewsOnly;
      }

      /// <summary>
      /// ProcessedAssetsCount is not set here and stays 0.
      /// </summary>
      public PreviewsSyncProgress(long lastAssetID, ProgressPreviewsAction action)
      {
         LastAssetID = lastAssetID;
         Action = action;
      }

      /// <summary>
      /// Returns the progress to the same state as the parameterless constructor.
      /// </summary>
      public void Reset()
      {
         LastAssetID = 0;
         ProcessedAssetsCount = 0;
         Action = ProgressPreviewsAction.SyncChangedPreviewsOnly;
      }
   }
}
