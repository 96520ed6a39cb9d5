/*
 * Exports, as a shared MEF IMessageHandler, the handler for update_asset messages, which uses the
 * base add-or-update processing unchanged. Its importing constructor takes the services in its own
 * order and passes them on in the order the base expects.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.IO;
using System.ComponentModel.Composition;

namespace Connecter.Model.MaxIntegration
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(Connecter.Integration.IMessageHandler))]
    class UpdateAssetMaxMessageHandler : AddUpdateMaxMessageHandlerBase<UpdateAssetMaxMessageContent>
    {
        /// <summary>
        /// The message name this handler gives to its base class.
        /// </summary>
        protected override string MessageName => "update_asset";

        [ImportingConstructor]
        public UpdateAssetMaxMessageHandler(IFileSystem fileSystem, IItemsManager itemsManager, Connecter.ISettingsManager settingsManager, ICurrentStateService currentStateService,
            IItemPreviewsManager itemPreviewsManager, IMessageDialog messageDialog, IRepositoriesManager repositoriesManager, ITagsManager tagsManager)
            : base(fileSystem, tagsManager, itemsManager, settingsManager, currentStateService, repositoriesManager, itemPreviewsManager, messageDialog)
        {

        }
    }

    /// <summary>
    /// It adds no members; the separate type gives the generic base a content type of its own for
    /// update_asset.
    /// </summary>
    public class UpdateAssetMaxMessageContent : AddUpdateMessageContentBase
    {
       
    }

}
