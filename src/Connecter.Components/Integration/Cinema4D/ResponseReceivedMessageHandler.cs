/*
 * Shared response handler that adds GenerateStudioPreviewsResponse to the message registry
 * inherited from its base when it is constructed.
 */
using System.ComponentModel.Composition;
using Connecter.Integration;

namespace Connecter.Components.Integration.Cinema4D {
  [Export(typeof(IMessageHandler))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class ResponseReceivedMessageHandler : ResponseReceivedMessageHandlerBase {
    public ResponseReceivedMessageHandler() {
      mMessageRegistry.Register(typeof(GenerateStudioPreviewsResponse));
    }
  }
}
