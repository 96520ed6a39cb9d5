/*
 * Declares three handler delegates, each taking a sender and its own event-args type. The manager
 * interface exposes one event of each kind: new products available, connection lost and connection
 * restored. The interface has no methods, so consumers can only subscribe.
 */
namespace Connecter.Model.WebProducts.DC
{
    public delegate void NewProductsAvailableEventHandler(object sender, NewProductsAvailableEventArgs args);
    public delegate void ConnectionLostEventHandler(object sender, ConnectionLostEventArgs args);
    public delegate void ConnectionRestoredEventHandler(object sender, ConnectionRestoredEventArgs args);

    public interface IDCWebProductsUpdatesManager
    {
        event NewProductsAvailableEventHandler NewProductsAvailable;
        event ConnectionLostEventHandler ConnectionLost;
        event ConnectionRestoredEventHandler ConnectionRestored;
    }
}
