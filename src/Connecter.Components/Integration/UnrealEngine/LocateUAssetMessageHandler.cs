/*
 * Handles messages of type "LocateUAsset": the content, expected as a LocateUAsset body, becomes a
 * LocateItemMessage for the asset path and goes to the message mediator. No response is sent back
 * to the client that sent the message.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Integration;
using Connecter.Messaging;
using Connecter.UI;

namespace Connecter.Components.Integration.UnrealEngine
{
	[Export( typeof( IMessageHandler ) )]
	[PartCreationPolicy( CreationPolicy.Shared )]
	internal class LocateUAssetMessageHandler : IMessageHandler
	{
		private readonly IMessageMediator mMessageMediator;

		[ImportingConstructor]
		public LocateUAssetMessageHandler( IMessageMediator messageMediator )
		{
			mMessageMediator = messageMediator;
		}

		public bool CanHandle( MessageMetadata messageMetadata )
		{
			return ( messageMetadata.Type == "LocateUAsset" );
		}

		public Type ExpectedContentBodyType( MessageMetadata messageMetadata )
		{
			return ( typeof( LocateUAsset ) );
		}

		public async Task<HandleMessageResult> HandleAsync( Message message )
		{
			var locateUAsset = message.Content as LocateUAsset;
			// A null or empty path sends nothing, and the handler still returns without a
			// response.
			if ( locateUAsset.AssetFullPath.IsNotNullOrEmpty() )
			{
				// The send is not awaited, so the handler returns before the mediator has finished
				// with the message.
				mMessageMediator.SendMessageAsync( new LocateItemMessage( locateUAsset.AssetFullPath.ToFilePath() ) );
			}
			return ( HandleMessageResult.WithoutResponse );
		}
	}
}
