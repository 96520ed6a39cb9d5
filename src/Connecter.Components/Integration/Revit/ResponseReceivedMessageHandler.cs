/*
 * Exported to MEF as a single shared IMessageHandler, it adds the Revit response types to
 * mMessageRegistry, a registry inherited from ResponseReceivedMessageHandlerBase.
 */
namespace Connecter.Components.Integration.Revit
{
    using System.ComponentModel.Composition;
    using Connecter.Integration;

    /// <summary>
    /// Handles responses received by Revit.
    /// </summary>
    [Export(typeof(IMessageHandler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class ResponseReceivedMessageHandler : ResponseReceivedMessageHandlerBase
    {
        /// <summary>
        /// Registers fourteen response types, each once. A response class left out of this list is
        /// not added to the registry by this handler, so a new response type has to be added here
        /// to be registered by it.
        /// </summary>
        public ResponseReceivedMessageHandler()
        {
            // register messages
            mMessageRegistry.Register(typeof (GetFamilyDataResponse));
            mMessageRegistry.Register(typeof (GetFamilyPreviewsResponse));
            mMessageRegistry.Register(typeof (GetFamilyTypePreviewsResponse));
            mMessageRegistry.Register(typeof (GetFamilyTypesPreviewsResponse));
            mMessageRegistry.Register(typeof (GetActiveProjectResponse));
            mMessageRegistry.Register(typeof (LoadFamilyInProjectResponse));
            mMessageRegistry.Register(typeof (LoadFamilyTypeInProjectResponse));
            mMessageRegistry.Register(typeof (GetFamilyDetailsResponse));
            mMessageRegistry.Register(typeof (GetActiveDocumentInfoResponse));
            mMessageRegistry.Register(typeof (ChangeRfaFilePreviewResponse));
            mMessageRegistry.Register(typeof (ImportAssetsResponse));
            mMessageRegistry.Register(typeof (DumpDocumentResponse));
            mMessageRegistry.Register(typeof (ConvertAssetsToFamilyResponse));
            mMessageRegistry.Register(typeof (CreateMaterialResponse));
        }
    }
}
