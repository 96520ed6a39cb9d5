/*
 * Six progress states for a web catalog, from None to ShowingStatus.
 */
namespace Connecter.ViewModels.WebCatalogsEventsDispatcher
{
  internal enum WebCatalogProgressViewModelState
  {
    None,
    WebCatalogNotActive,
    SyncNotStarted, StartingSync,
    SwitchingToThisInstance, ShowingStatus
  }
}
