/*
 * Logging hooks for a sent request and its received response, both keyed by an integer session ID.
 */
namespace Connecter.Components.Integration
{
  using Connecter.Integration;

  internal interface IRequestResponseLogger
  {
    void RequestSent(int sessionID, IntegrationMessage message);

    void ResponseReceived(int sessionID, MessageMetadata metadata, object response);
  }
}
