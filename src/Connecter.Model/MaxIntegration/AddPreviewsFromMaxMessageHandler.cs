/*
 * Handles add_previews messages from the integration channel by attaching the supplied previews to
 * the item at a given file path.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.IO;

namespace Connecter.Model.MaxIntegration
{
    [Export(typeof(IMessageHandler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class AddPreviewsFromMaxMessageHandler : MaxMessageHandlerBase<AddPreviewsFromMaxMessageContent>
    {
        protected override string MessageName { get { return "add_previews"; } }

        [ImportingConstructor]
        public AddPreviewsFromMaxMessageHandler(IFileSystem fileSystem, ITagsManager tagsManager, IItemsManager itemsManager, ISettingsManager settingsManager, ICurrentStateService currentStateService, IRepositoriesManager repositoriesManager, IItemPreviewsManager itemPreviewsManager, Services.IMessageDialog messageDialog)
            : base(fileSystem, tagsManager, itemsManager, settingsManager, currentStateService, repositoriesManager, itemPreviewsManager, messageDialog)
        {
        }

        /// <summary>
        /// Runs on the thread pool. It resolves the item for the message's file path, then adds the
        /// previews, passing on the auto-hide and remove-old flags.
        /// </summary>
        protected override Task ProcessMessageContentAsync(AddPreviewsFromMaxMessageContent content)
        {
            return Task.Run(async () =>
            {
                var destinationItem = mItemsManager.GetItemFor(content.FileFullPath);

                await AddPreviewsToItemAsync(destinationItem, content.Previews, content.AutoHidePreviews, content.RemoveOldPreviews).ConfigureAwait(false);
            });
        }
    }

    /// <summary>
    /// Body of an add_previews message. Public settable properties let XmlSerializer fill it from
    /// the message's Body element.
    /// </summary>
    public class AddPreviewsFromMaxMessageContent
    {
        public string FileFullPath { get; set; }
        public bool AutoHidePreviews { get; set; }
        public bool RemoveOldPreviews { get; set; }
        public Preview[] Previews { get; set; }
    }
}
