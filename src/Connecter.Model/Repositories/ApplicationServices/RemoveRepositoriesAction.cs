/*
 * Removes a set of repositories after checking the remove permission and getting the user's
 * confirmation, reporting progress for the whole run and around each repository. ExecuteAsync
 * drives the sequence: the permission check, then a question whose wording depends on the
 * repository count and on whether any repository has catalogued items, then removal. A failure on
 * one repository is collected rather than stopping the loop, and one summary error is shown at the
 * end, chosen by how many failed. Any other exception gives a generic error and a log entry, and
 * progress is marked finished in every case.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Repositories.ApplicationServices
{
    internal class RemoveRepositoriesAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IRepositoriesManager mRepositoriesManager;

        private readonly RemoveRepositoriesActionParams mParams;

        public RemoveRepositoriesAction(IMessageDialog messageDialog, IPermissionsManager permissionsManager, IRepositoriesManager repositoriesManager, RemoveRepositoriesActionParams prms)
        {
            mMessageDialog = messageDialog;
            mPermissionsManager = permissionsManager;
            mRepositoriesManager = repositoriesManager;
            mParams = prms;
        }

        /// <summary>
        /// OnActionStarted is paired with OnActionFinished in the finally block, so progress is
        /// closed even when permission is denied, the user declines, or an exception escapes.
        /// </summary>
        public async Task ExecuteAsync()
        {
            mParams.Progress.OnActionStarted();

            try
            {
                if (HasPermissions())
                {
                    // If the user declines, the action ends with nothing removed and no further
                    // message.
                    if (await AskUserToRemoveFoldersAsync())
                    {
                        await RemoveRepositoriesAsync();
                    }
                }
                else
                {
                    await mMessageDialog.ShowErrorAsync("You don't have permissions to perform this action");
                }
            }
            catch (Exception ex)
            {
                mMessageDialog.ShowErrorAsync("Sorry... something went wrong");
                Task.Run(() => Log.Error(ex, "Error while removing repository"));
            }
            finally
            {
                mParams.Progress.OnActionFinished();
            }
        }

        /// <summary>
        /// Only the RemoveRepository permission is checked, and the result is simply that check's
        /// answer.
        /// </summary>
        private bool HasPermissions()
        {
            if (!mPermissionsManager.HasPermissionsFor(RepositoryPermissions.RemoveRepository))
                return false;
            
            return true;
        }

        /// <summary>
        /// Repositories are removed one at a time in enumeration order. Each gets a
        /// started/finished progress pair, and finished is reported from finally even if the
        /// removal throws.
        /// </summary>
        private async Task RemoveRepositoriesAsync()
        {
            List<Exception> failedTasks = new List<Exception>();

            foreach (var repository in this.mParams.Repositories)
            {
                this.mParams.Progress.OnActionStartedOn(repository);

                try
                {
                    // TryRemoveRepositoryAsync catches its own exceptions into failedTasks, so one
                    // failing repository does not stop the rest.
                    await this.TryRemoveRepositoryAsync(repository, failedTasks);

                }
                finally
                {
                    this.mParams.Progress.OnActionFinishedOn(repository);
                }

            }

            // Nothing is shown when every removal succeeds.
            if (failedTasks.Any())
                await ProcessExceptionsAsync(failedTasks).ConfigureAwait(false);
        }

        private async Task<bool> AskUserToRemoveFoldersAsync()
        {
            // A single check across all repositories decides which warning text is used.
            bool hasCataloguedItems = await this.mRepositoriesManager.HasCataloguedItemsInAnyRepositoryAsync(this.mParams.Repositories);

            var message = this.GetRemoveRepositoriesMessage(hasCataloguedItems);

            MessageDialogResult response =
            await this.mMessageDialog.ShowQuestionWithWarningAsync(message, "Yes, remove", "No");

            // Any answer other than Yes counts as a refusal.
            return response == MessageDialogResult.Yes;
        }

        /// <summary>
        /// Picks one message by failure count. Exactly one failure shows that exception with its
        /// text; a count equal to the number of repositories says "these folders"; otherwise it
        /// says "some folders". With 3 repositories, 1 failure takes the first branch, 3 the second
        /// and 2 the third. A single repository that fails hits the first branch before the
        /// all-failed check.
        /// </summary>
        private async Task ProcessExceptionsAsync(IReadOnlyList<Exception> failedTasks)
        {
            if (failedTasks.Count == 1)
            {
                await mMessageDialog.ShowErrorAsync(failedTasks.First(), "Could not remove that folder.\nSomething went very wrong ...").ConfigureAwait(false);
            }
            else if (failedTasks.Count == this.mParams.Repositories.Count())
            {
                await mMessageDialog.ShowErrorAsync("Could not remove these folders.\nSomething went very wrong ...").ConfigureAwait(false);
            }
            else
            {
                await mMessageDialog.ShowErrorAsync("Could not remove some folders.\nSomething went very wrong ...").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Chooses among four texts: a catalogued-items warning or a plain confirmation. Each uses
        /// the singular only for exactly one repository, so zero or several get the plural.
        /// </summary>
        private string GetRemoveRepositoriesMessage(bool hasCataloguedItems)
        {
            if (hasCataloguedItems)
            {
                if(this.mParams.Repositories.Count() != 1)
                    return "There are cataloged assets contained in these folders, \nif you remove them, the assets will be removed too.\n\nRemove anyway?";
                else
                    return "There are cataloged assets contained in this folder, \nif you remove it, the assets will be removed too.\n\nRemove anyway?";
            }

            if (this.mParams.Repositories.Count() != 1)
                return "Are you sure you want to remove these folders?";
            else
                return "Are you sure you want to remove this folder?";
        }

        /// <summary>
        /// The exception is added to the shared list and logged with the repository, then swallowed
        /// so the caller's loop continues.
        /// </summary>
        private async Task TryRemoveRepositoryAsync(IRepository repository, List<Exception> failedTasks)
        {
            try
            {
                await this.mRepositoriesManager.RemoveRepositoryAsync(repository);
            }
            catch (Exception ex)
            {
                failedTasks.Add(ex);
                Task.Run(() => Log.Error(ex, "exception while trying to delete the repository: {0}", repository));
            }
        }
    }
}
