/*
 * Compile-time sync settings: a 60-second retry interval, 10 occurrences to report, and replacing
 * unavailable images.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
   internal class SyncSettings
   {
      public const int RetryIntervalInSeconds = 60;
      public const int OccurrencesCountToReport = 10;
      public const UnavailableImagesStrategy UnavailableImagesStrategy = Connecter.Teamwork.Components.WebCatalogsEventDispatcher.UnavailableImagesStrategy.ReplaceImage;
   }
}
