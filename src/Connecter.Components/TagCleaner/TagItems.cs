/*
 * A developer tool that, after a Yes answer, strips every tag in the root container and its
 * descendants from the items tagged with it. Run keeps a loading dialog up while the work runs on
 * a thread-pool task. It then closes the dialog plainly on success, or with an error message after
 * logging the exception.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Components.TagCleaner
{
    /// <summary> Delete all items from categories </summary>
    internal class TagItems : ToolPluginBase
    {
        private readonly IItemsManager mItemsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IMessageDialog mMessageDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

        /// <summary>
        /// Along with the display name, the base receives the default PluginAvailability value and
        /// double.MaxValue.
        /// </summary>
        [ImportingConstructor]
        public TagItems(
            IItemsManager itemsManager,
            IRootTagsContainer tagsContainer,
            IMessageDialog messageDialog,
            ILoadingDialogPresenterService loadingDialogPresenter
            )
            : base("(DEV) Category Items Cleaner", default(PluginAvailability), double.MaxValue)
        {
            mItemsManager = itemsManager;
            mTagsContainer = tagsContainer;
            mMessageDialog = messageDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;
        }

        public override async void Run()
        {
            //Show yes/no prompt
            const string question = "Remove all Items from categories?";
            var result = mMessageDialog.ShowQuestion(question, "Yes", "No");

            // For any result but Yes, Run returns here, so no dialog is shown and no tag is
            // touched.
            if (result != MessageDialogResult.Yes) return;

            //Busy since this may take a while
            var dialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Working...");

            try
            {
                //Run async tasks
                await RemoveCategoriesAsync();

                //Complete
                dialog.StopLoading();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while removing item from categories");
                // Ending the dialog with the error status keeps it from staying open after a
                // failure.
                dialog.StopLoading("Error while removing item from categories", LoadingDialogStatusMessage.Error);
            }
        }

        private Task RemoveCategoriesAsync()
        {
            return Task.Run(
                async () =>
                {
                    // The tag list is built once, up front. The tags are then processed in
                    // sequence, each UntagItemsAsync awaited before the next, so the first
                    // exception skips the rest.
                    var tags = mTagsContainer.DescendantsAndSelf().ToArray();

                    foreach (var t in tags)
                    {
                        await mItemsManager.UntagItemsAsync(t.GetTaggedItems(), t).ConfigureAwait(false);
                    }
                }
            );
        }
    }
}
