/*
 * Registers a tool plugin titled "Category Items Cleaner" that takes the tag off every tagged item
 * once the user confirms, while keeping the tags themselves. The flow matches the tag cleaner: a
 * question through the message mediator, a loading dialog, background work through Task.Run, and
 * the dialog closed with success or, after logging, an error status.
 */
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Models.Components.TagCleaner
{
    class TagItems : ToolPluginBase
    {
        private readonly IItemsManager mItemsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IMessageMediator mMessageMediator;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

        [ImportingConstructor]
        public TagItems(IItemsManager itemsManager,
                        IRootTagsContainer tagsContainer,
                        IMessageMediator messageMediator,
                        ILoadingDialogPresenterService loadingDialogPresenter)
            : base("Category Items Cleaner")
        {
            mItemsManager = itemsManager;
            mTagsContainer = tagsContainer;
            mMessageMediator = messageMediator;
            mLoadingDialogPresenter = loadingDialogPresenter;

        }

        override public async void Run()
        {
            if (this.mMessageMediator.SendShowQuestionMessage(
              "Remove all Items from categories?",
              "Yes",
              "No",
              false,
              "Cancel") == MessageDialogResult.FirstButton)
            {
                var dialog = await this.mLoadingDialogPresenter.ShowLoadingDialogAsync("Working...");

                try
                {
                    await this.RemoveCategoriesAsync();


                    dialog.StopLoading();

                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while removing item from categories");
                    dialog.StopLoading("Error while removing item from categories", LoadingDialogStatusMessage.Error);
                }
            }
        }

        private Task RemoveCategoriesAsync()
            => Task.Run(async () =>
            {
                // DescendantsAndSelf flattens the whole tag tree, so nested tags are cleared as
                // well as the root. ToArray fixes that list before any items are untagged.
                var tags = this.mTagsContainer.DescendantsAndSelf().ToArray();
                foreach (var tag in tags)
                {
                    // Each tag's items are untagged in one call, and that call is awaited before
                    // the next tag starts. ConfigureAwait(false) keeps the continuation from
                    // resuming on a captured context.
                    await this.mItemsManager.UntagItemsAsync(tag.GetTaggedItems(), tag).ConfigureAwait(false);
                }
            });
    }
}
