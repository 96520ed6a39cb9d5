/*
 * Offers an "Add to Version Control" menu entry for tag, item and repository selections, and hands
 * the chosen items to an AddNewVersionCommandAction. Each entry point first checks add-version
 * permission and shows the insufficient-permissions message if it is missing. It then gathers the
 * items and calls AddNewVersion, which starts the action without awaiting it. Tag and repository
 * selections run in Silent mode, while a direct item selection runs in Normal mode. Repository
 * items are collected batch by batch, and the user can cancel once more than 100 have accumulated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using sybelio.Diagnostics;
using sybelio.IO;

using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using Connecter.Services;
using Connecter.UI.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Represents the command that adds items to version control
    /// </summary>
    internal class AddNewVersionItemsContextMenuCommand : VCSContextMenuCommandBase, IRepositoriesContextMenuCommand, ITagsContextMenuCommand
    {
        /// <summary>
        /// Set once in the constructor. Five of these are passed to every
        /// AddNewVersionCommandAction; the items manager, type system and settings manager are used
        /// only when enumerating a repository.
        /// </summary>
        private readonly IItemsManager mItemsManager;
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
        private readonly IAddNewVersionDialogPresenterService mAddNewVersionDialogPresenterService;

        /// <summary>
        /// Gets the ordering priority.
        /// Menu items are ordered ascending by this property.
        /// </summary>
        public override double OrderingPriority => 40;

        /// <summary>
        /// Initializes a new instance of the <see cref="AddNewVersionItemsContextMenuCommand" /> class.
        /// </summary>
        public AddNewVersionItemsContextMenuCommand(
            IItemsManager itemsManager,
            IItemTypeSystem typeSystem,
            IMessageDialog messageDialog,
            ISettingsManager settingsManager,
            IVersionControlSystem versionControlSystem,
            IPopupNotificationsQueue popupNotificationsQueue,
            ILoadingDialogPresenterService loadingDialogPresenterService,
            IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService)
        {
            mItemsManager = itemsManager;
            mTypeSystem = typeSystem;
            mMessageDialog = messageDialog;
            mSettingsManager = settingsManager;
            mVersionControlSystem = versionControlSystem;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mLoadingDialogPresenterService = loadingDialogPresenterService;
            mAddNewVersionDialogPresenterService = addNewVersionDialogPresenterService;
        }

        /// <summary>
        /// Gets the menu item status for the specified context
        /// </summary>
        /// <param name="ctx">Context in which this command is being executed</param>
        public override CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
        {
            // Always enabled for tags, whatever the selection; an empty tag selection is handled
            // in Execute by doing nothing.
            return CommandStatus.Enabled("Add to Version Control");
        }

        /// <summary>
        /// Gets the menu item status for the specified context
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Hidden as soon as any selected item's file is missing on disk; with an empty
            // selection All returns true, so the entry stays enabled.
            if (IsAvailable(ctx))
            {
                return CommandStatus.Enabled("Add to Version Control");
            }

            return CommandStatus.NotAvailable;
        }

        /// <summary>
        /// Gets the menu item status for the specified context
        /// </summary>
        /// <param name="ctx">Context in which this command is being executed</param>
        public override CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            // Offered only when exactly one repository is targeted, because Execute reads a single
            // ctx.Target.
            return ctx.ContainsSingleRepository
                         ? CommandStatus.Enabled("Add to Version Control")
                         : CommandStatus.NotAvailable;
        }

        /// <summary>
        /// Executes the command with the given context
        /// </summary>
        /// <param name="ctx">Context in which this command is being executed</param>
        public override async void Execute(TagsContextMenuCommandContext ctx)
        {
            // As for item selections, permission is checked before adding versions.
            if (!mVersionControlSystem.HasPermissionsToAddVersions())
            {
                // The message call is not awaited, so the method returns immediately after
                // starting it.
                mMessageDialog.ShowInsufficientPermissionsAync();
                return;
            }

            var items = GetItemsFromTags(ctx);

            // With no items, no warning is shown and no action is started.
            if (items.Any())
            {
                // The helper decides whether the user must confirm a large selection; because of
                // ConfigureAwait(false), the code after it may run off the original
                // synchronization context.
                var shouldContinue = await ShowTooManyAssetsWarningIfNecessaryAsync(items, mMessageDialog)
                    .ConfigureAwait(false);

                if (shouldContinue)
                {
                    // Silent mode is used for tag and repository selections, and Normal mode only
                    // for directly selected items.
                    AddNewVersion(items, AddNewVersionCommandActionMode.Silent);
                }
            }
        }

        /// <summary>
        /// Implementation of the actual command (invoked when the user clicks on the menu item).
        /// </summary>
        /// <param name="ctx">The context the command is invoked in</param>
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            if (mVersionControlSystem.HasPermissionsToAddVersions())
            {
                AddNewVersion(ctx.GetSelectedItems(), AddNewVersionCommandActionMode.Normal);
            }
            else
            {
                mMessageDialog.ShowInsufficientPermissionsAync();
            }
        }

        /// <summary>
        /// Executes the command with the given context
        /// </summary>
        /// <param name="ctx">Context in which this command is being executed</param>
        public override async void Execute(RepositoriesContextMenuCommandContext ctx)
        {
            if (!mVersionControlSystem.HasPermissionsToAddVersions())
            {
                mMessageDialog.ShowInsufficientPermissionsAync();
                return;
            }

            // After cancellation this list is empty; after any other failure it holds the items
            // collected before the failure.
            var items = await GetItemsFromRepositoryAsync(ctx.Target.DirectoryPath)
                .ConfigureAwait(false);

            if (items.Any())
            {
                AddNewVersion(items, AddNewVersionCommandActionMode.Silent);
            }
        }

        private bool IsAvailable(ItemsContextMenuCommandContext ctx)
        {
            // Example: of three selected items, if one has IsFileMissingInFS set, All returns
            // false and the entry is not available.
            return ctx.EnumerateSelectedItems().All(i => !i.IsFileMissingInFS);
        }

        private void AddNewVersion(IEnumerable<IBaseItem> items, AddNewVersionCommandActionMode mode)
        {
            var action = new AddNewVersionCommandAction(
                mMessageDialog,
                mVersionControlSystem,
                mPopupNotificationsQueue,
                mLoadingDialogPresenterService,
                mAddNewVersionDialogPresenterService,
                new AddNewVersionCommandActionParams(items, mode));

            // The returned task is not awaited, so AddNewVersion returns before the action
            // finishes.
            action.ExecuteAsync();
        }

        private async Task<IReadOnlyList<IBaseItem>> GetItemsFromRepositoryAsync(DirectoryPath directoryPath)
        {
            // Assigned inline inside the call below, so the same lambda is both stored here and
            // passed as the batch callback.
            Action<IEnumerable<IBaseItem>> OnItemsFromRepositoryEnumerated = null;
            var items = new List<IBaseItem>();
            // Makes sure the warning is shown at most once per enumeration, however many batches
            // follow.
            var hasShownWarning = false;
            var cancellationTokeSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokeSource.Token;
            // Files are filtered by the global file-types list and folders by the global
            // folder-names ignore list.
            var options = new RepositoryEnumerationOptions
            (
                true,
                FilesFilter.FromString(mTypeSystem.GlobalFileTypesList),
                FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList)
            );

            try
            {
                await mItemsManager
                    .EnumerateItemsFromRepositoryAsync(
                        directoryPath,
                        options,
                        cancellationToken,
                        OnItemsFromRepositoryEnumerated = (itemsFromRepository) =>
                        {
                            items.AddRange(itemsFromRepository);

                            // Example: batches of 60 and then 50 items bring the count to 110
                            // after the second batch, which is above 100, so the warning appears
                            // once; later batches do not prompt again.
                            if (!hasShownWarning && items.Count > 100)
                            {
                                hasShownWarning = true;
                                // Blocks the enumeration callback until the user answers, so no
                                // further batches are added while the dialog is open.
                                var shouldContinue = ShowTooManyAssetsWarningAsync(mMessageDialog).Result;

                                if (!shouldContinue)
                                {
                                    // Signals the token handed to the enumeration so that it can
                                    // stop early.
                                    cancellationTokeSource.Cancel();
                                    cancellationTokeSource.Dispose();
                                }
                            }
                        })
                    .ConfigureAwait(false);

                // Throws even if the enumeration returned normally after a cancel, so that the
                // catch below still clears the list.
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                // Clearing the list makes the caller see no items, so a cancelled enumeration adds
                // nothing to version control.
                items.Clear();
            }
            catch (Exception ex)
            {
                // Other failures are only logged; the partially filled list is still returned and
                // may be added.
                Log.Error(ex, "Error while enumerating items");
            }

            return items;
        }
    }
}
