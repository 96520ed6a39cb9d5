/*
 * Adds ErrorResponse and GenericResponse to the mMessageRegistry that
 * ResponseReceivedMessageHandlerBase provides, and MEF exports the class as one shared
 * IMessageHandler.
 */
using Connecter.Integration;
using System.ComponentModel.Composition;

namespace Connecter.Components.Integration.MessageHandlers
{
    [Export(typeof(IMessageHandler))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    class CommonResponseReceivedMessageHandler : ResponseReceivedMessageHandlerBase
    {
        public CommonResponseReceivedMessageHandler() : base()
        {
            mMessageRegistry.Register(typeof(ErrorResponse));
            mMessageRegistry.Register(typeof(GenericResponse));
        }
      
    }
}
