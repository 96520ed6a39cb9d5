/*
 * Applies an add-or-update asset message to the item for its file, for any content type derived
 * from AddUpdateMessageContentBase. The steps run one after another: check that the file's folder
 * is in a repository, look up the item, then set its description, previews and categories. If the
 * folder check returns false, the method returns before the item lookup and changes nothing.
 * ConfigureAwait(false) on each await means the later steps may run off the caller's context.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.IO;
using System;
using System.Threading.Tasks;

namespace Connecter.Model.MaxIntegration
{
    internal abstract class AddUpdateMaxMessageHandlerBase<TMessageContent> : MaxMessageHandlerBase<TMessageContent>
        where TMessageContent : AddUpdateMessageContentBase
    {
        protected AddUpdateMaxMessageHandlerBase(
            IFileSystem fileSystem,
            ITagsManager tagsManager,
            IItemsManager itemsManager,
            Connecter.ISettingsManager settingsManager,
            ICurrentStateService currentStateService,
            IRepositoriesManager repositoriesManager,
            IItemPreviewsManager itemPreviewsManager,
            IMessageDialog messageDialog)
            :base(fileSystem, tagsManager, itemsManager, settingsManager, currentStateService, repositoriesManager, itemPreviewsManager, messageDialog)
        {

        }

        protected override async Task ProcessMessageContentAsync(TMessageContent content)
        {
            // For example, a FileFullPath of C:\assets\chair.max gives C:\assets, which is the
            // folder that gets checked.
            var assetDirectoryName = System.IO.Path.GetDirectoryName(content.FileFullPath);
            var isAssetDirectoryInRepository = await EnsureAssetDirectoryIsContainedAsync(assetDirectoryName).ConfigureAwait(false);
            if (!isAssetDirectoryInRepository)
                return;

            var item = mItemsManager.GetItemFor(content.FileFullPath);

            // The description is written only when StringUtil.IsNullOrEmpty reports false, so a
            // message without one leaves the stored description untouched.
            if (!StringUtil.IsNullOrEmpty(content.Description))
            {
                await mItemsManager.SetItemDescriptionAsync(item, content.Description).ConfigureAwait(false);
            }

            // Previews are handled before categories; each call is awaited before the next one
            // starts.
            await AddPreviewsToItemAsync(item, content.Previews, content.AutoHidePreviews, content.RemoveOldPreviews).ConfigureAwait(false);

            await AddItemToCategoriesAsync(item, content.Categories, content.RemoveOldCategories).ConfigureAwait(false);            
        }       
    }
}
