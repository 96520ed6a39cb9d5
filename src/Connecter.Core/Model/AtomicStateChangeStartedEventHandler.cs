/*
 * Delegate signature for handlers that receive AtomicStateChangeStartedEventArgs.
 */
namespace Connecter.Model
{
    public delegate void AtomicStateChangeStartedEventHandler(object sender, AtomicStateChangeStartedEventArgs e);
}
