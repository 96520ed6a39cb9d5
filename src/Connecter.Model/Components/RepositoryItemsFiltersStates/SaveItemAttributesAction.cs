/*
 * Stores a repository's items-filter states as a serialized attribute, optionally pushing it down
 * to subfolders. ExecuteAsync decides whether to write: when ApplyOnSubfolders is set, it asks the
 * repositories manager whether any child already carries the same attribute key, and if so it asks
 * the user to confirm the override. UpdateItemsFilterStatesAsync then serializes the states and
 * writes them with recursive or non-recursive options.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Components.RepositoryItemsFiltersStates
{
    /// <summary>
    /// Saves the items filters states attribute of a repository, optionally applying it on its subfolders.
    /// </summary>
    internal class SaveItemAttributesAction
    {
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly SaveItemAttributesActionParams mParams;
        private readonly CancellationToken mCancellation;

        public SaveItemAttributesAction(IRepositoriesManager repositoriesManager, IMessageDialog messageDialog, CancellationToken cancellation, SaveItemAttributesActionParams prms)
        {
            this.mRepositoriesManager = repositoriesManager;
            this.mMessageDialog = messageDialog;
            this.mParams = prms;
            this.mCancellation = cancellation; 
        }

        public async Task ExecuteAsync()
        {
            // Stays null when subfolders are not involved, so the confirmation prompt below runs
            // only after a check that found existing children.
            bool? checkedBeforeOverwrite = null;

            if (this.mParams.ApplyOnSubfolders)
            {
                var hasChildrenWithItemFilterAttribute = await this.mRepositoriesManager
                    .HasChildrenWithAttributeAsync(this.mParams.Repository, RepositoryAttributeKeys.ItemsFiltersStates, false)
                    .ConfigureAwait(false);

                checkedBeforeOverwrite = hasChildrenWithItemFilterAttribute;

                // The token is checked here and not handed to the manager calls, so a cancellation
                // before this point still lets the child query finish.
                if (this.mCancellation.IsCancellationRequested)
                {
                    return;
                }
            }

            if (checkedBeforeOverwrite == true)
            {
                var result = await this.mMessageDialog.ShowQuestionAsync(
                    "One or more subfolders already have saved filters.\nWould you like to override using the current filtering?",
                    "Override",
                    "Cancel",
                    false,
                    "Cancel"
                ).ConfigureAwait(false);

                // Only Cancel stops the save; any other dialog result goes on to overwrite.
                if (result == MessageDialogResult.Cancel)
                {
                    return;
                }
            }

            await UpdateItemsFilterStatesAsync().ConfigureAwait(false);
        }

        private async Task UpdateItemsFilterStatesAsync()
        {
            // The subfolder flag is kept inside the serialized value as well as being used to
            // choose the update options.
            var itemFilterStatesAttribute = new ItemsFilterStates(this.mParams.ApplyOnSubfolders, this.mParams.ItemsFiltersStates);
            var attributeValue = ItemsFilterStatesSerializer.Serialize(itemFilterStatesAttribute);

            var updateOptions = this.mParams.ApplyOnSubfolders ? RepositoryAttributeUpdateOptions.ApplyOnSubitems : RepositoryAttributeUpdateOptions.NoRecursive;

            await this.mRepositoriesManager
                .AddOrUpdateAttributeAsync(this.mParams.Repository, RepositoryAttributeKeys.ItemsFiltersStates, attributeValue, updateOptions)
                .ConfigureAwait(false);
        }
    }
}
