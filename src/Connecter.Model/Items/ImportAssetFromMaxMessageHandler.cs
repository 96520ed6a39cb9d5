/*
 * Handles the "import_asset" message by reusing AddUpdateMaxMessageHandlerBase for the typed
 * ImportAssetFromMaxMessageContent. The handler adds no logic of its own: it supplies the message
 * name and passes its injected services to the base.
 */
using Connecter.IPC;
using Connecter.Services;
using Connecter.IO;
using sybelio.IO;
using System.ComponentModel.Composition;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Shared creation policy makes the composition container hand the same single instance to
    /// every importer of IMessageHandler.
    /// </summary>
    [Export(typeof(Connecter.Integration.IMessageHandler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ImportAssetFromMaxMessageHandler : AddUpdateMaxMessageHandlerBase<ImportAssetFromMaxMessageContent>
    {
        /// <summary>
        /// The name this handler reports for the messages it takes.
        /// </summary>
        protected override string MessageName { get { return "import_asset"; } }

        //---------------------------------------------------------------------------------------------------------------------
        // Constructors
        //---------------------------------------------------------------------------------------------------------------------

        [ImportingConstructor]
        public ImportAssetFromMaxMessageHandler(IFileSystem fileSystem,
                                                 IItemsManager itemsManager, ISettingsManager settingsManager,
                                                 ICurrentStateService currentStateService, IItemPreviewsManager itemPreviewsManager,
                                                 IMessageDialog messageDialog,
                                                 IRepositoriesManager repositoriesManager, ITagsManager tagsManager)
            : base(fileSystem, tagsManager, itemsManager, settingsManager, currentStateService, repositoriesManager,
                   itemPreviewsManager, messageDialog)
        { }
    }
}
