/*
 * Creates Max message senders from a name, a description and optional auto-stop settings, and
 * exposes a collection of senders.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  using System.Collections.Generic;

  internal interface IMaxIntegrationMessageSenderFactory
  {
    IEnumerable<IMaxIntegrationMessageSender> Senders { get; }

    IMaxIntegrationMessageSender Create(string name, string description, AutoStopSettings autoStopSettings = null);
  }
}
