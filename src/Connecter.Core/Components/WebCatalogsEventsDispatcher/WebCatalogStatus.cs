/*
 * Whether a web catalog is active or not active.
 */
namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    public enum WebCatalogStatus
    {
        Active,
        NotActive
    }
}
