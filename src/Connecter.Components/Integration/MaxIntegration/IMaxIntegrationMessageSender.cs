/*
 * Max message sender that adds a description and can start a new instance with additional data.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  internal interface IMaxIntegrationMessageSender : IIntegrationMessageSender
  {
    string Description { get; }

    void StartNewInstance(IDedicatedInstanceStarterAdditionalData data);
  }
}
