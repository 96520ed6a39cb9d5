/*
 * Shared MEF message handler that registers four response message types in the mMessageRegistry
 * inherited from ResponseReceivedMessageHandlerBase. Registration happens in the constructor, so
 * the types are in place as soon as the part is created.
 */
using System.ComponentModel.Composition;
using Sybelio.FileFormats.Revit;

using Connecter.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(Connecter.Integration.IMessageHandler))]
	class ResponseReceivedMessageHandler : ResponseReceivedMessageHandlerBase
	{
		public ResponseReceivedMessageHandler()
		{
			mMessageRegistry.Register(typeof(GetMaterialsDataResponse));
			mMessageRegistry.Register(typeof(GetMaterialsMetadataResponse));
			mMessageRegistry.Register(typeof(GenerateStudioPreviewsResponse));
			mMessageRegistry.Register(typeof(GenerateMaterialPreviewResponse));
		}
	}
}
