/*
 * Registers a tool plugin titled "Tag Cleaner" that deletes every top-level tag in the root tag
 * container once the user confirms. Run asks its question through the message mediator and then
 * shows a loading dialog. It then awaits RemoveCategoriesAsync, which runs on a thread-pool
 * thread. The dialog closes either plainly on success or, after the exception is logged, with an
 * error status.
 */
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Messaging;
using System.ComponentModel.Composition;
using sybelio.Diagnostics;

namespace Connecter.Models.Components.TagCleaner
{
    class TagCleaner : ToolPluginBase
    {
        private readonly ITagsManager mTagsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IMessageMediator mMessageMediator;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

        /// <summary>
        /// MEF supplies every dependency through ImportingConstructor, and the base constructor
        /// receives the name shown for the tool.
        /// </summary>
        [ImportingConstructor]
        public TagCleaner(ITagsManager tagsManger,
                          IRootTagsContainer tagsContainer,
                          IMessageMediator messageMediator,
                          ILoadingDialogPresenterService loadingDialogPresenter)
            : base("Tag Cleaner")
        {
            mTagsManager = tagsManger;
            mTagsContainer = tagsContainer;
            mMessageMediator = messageMediator;
            mLoadingDialogPresenter = loadingDialogPresenter;

        }

        public override async void Run()
        {
            // Only the first button, "Yes", goes on; "No" and "Cancel" both leave the tags
            // untouched.
            if (this.mMessageMediator.SendShowQuestionMessage(
              "Remove all categories?",
              "Yes",
              "No",
              false,
              "Cancel") == MessageDialogResult.FirstButton)
            {
                var dialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Working...");

                try
                {
                    await RemoveCategoriesAsync();


                    dialog.StopLoading();
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while removing categories");
                    dialog.StopLoading("An error occured while removing categories", LoadingDialogStatusMessage.Error);
                }

            }
        }

        private Task RemoveCategoriesAsync()
            => Task.Run(async () =>
            {
                // The container's tags are copied first, so the loop works from a fixed list even
                // if deleting changes the container. Tags are deleted one at a time, each awaited
                // before the next.
                var tags = mTagsContainer.ToArray();

                foreach (var tag in tags)
                {
                    await mTagsManager.DeleteTagAsync(tag).ConfigureAwait(false);
                }
            });
    }
}
