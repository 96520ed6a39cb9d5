/*
 * Availability of the web catalogs service; Initializing is the default value.
 */
namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    public enum ServiceState
    {
        Initializing,
        Available,
        NotAvailable,
        NotSupported
    }
}
