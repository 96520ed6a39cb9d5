/*
 * Response handler built on ResponseReceivedMessageHandlerBase whose constructor adds
 * GetActiveProjectResponse to the inherited message registry.
 */
using System.ComponentModel.Composition;

using Connecter.Extensibility;
using Connecter.Integration;

namespace Connecter.Components.Integration.UnrealEngine
{
	[Export( typeof( IMessageHandler ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class ResponseReceivedMessageHandler : ResponseReceivedMessageHandlerBase
	{
		public ResponseReceivedMessageHandler()
		{
			// Registration happens once, because the part is created as a single shared instance.
			mMessageRegistry.Register( typeof( GetActiveProjectResponse ) );
		}
	}
}
