/*
 * Availability state of a message sender: available, not available, or stopped.
 */
namespace Connecter.Components.Integration
{
  internal enum MessageSenderStatus
  {
    Available,
    NotAvailable,
    Stopped,
  }
}
