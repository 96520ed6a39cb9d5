/*
 * Describes a consumer that exposes a Max integration message sender.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  internal interface IMaxDedicatedInstanceUser
  {
    IMaxIntegrationMessageSender Sender { get; }
  }
}
