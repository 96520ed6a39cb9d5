/*
 * Delegate signature for handlers that receive AtomicStateChangedEventArgs.
 */
namespace Connecter.Model
{
    public delegate void AtomicStateChangedEventHandler(object sender, AtomicStateChangedEventArgs e);
    
}
