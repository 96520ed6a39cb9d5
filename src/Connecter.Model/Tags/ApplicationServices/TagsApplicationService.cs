/*
 * Handles tag commands from the user interface: adding a tag, deleting a tag with an undo popup,
 * and starting the icon and colour change flows. Before adding, AddTagAsync asks
 * CreateTagSettingsProvider whether duplicate names should be flagged, and a missing setting
 * counts as yes. If a tag with that name exists, a Yes/No dialog decides whether to go on. Ticking
 * the dialog's don't-ask-again option stores a setting that turns the check off for later adds.
 * Settings reads and writes run through the dispatcher service.
 */
using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Model.Tags.ApplicationServices {
    /// <summary>
    /// With the shared creation policy, MEF gives each importer in a container the same instance,
    /// so there is one settings provider per container.
    /// </summary>
    [Export(typeof(ITagsApplicationService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class TagsApplicationService : ITagsApplicationService {
        readonly IUndoManager mUndoManager;
        readonly ITagsManager mTagsManager;
        readonly IItemsManager mItemsManager;
        readonly IMessageDialog mMessageDialog;
        readonly IMessageMediator mMessageMediator;
        readonly IRootTagsContainer mRootTagsContainer;
        readonly CreateTagSettingsProvider mSettingsProvider;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        [ImportingConstructor]
        public TagsApplicationService(IUndoManager undoManager, ITagsManager tagsManager,
            IItemsManager itemsManager, IMessageDialog messageDialog, IDispatcherService dispatcher, IMessageMediator messageMediator,
            ISettingsManager settingsManager, IRootTagsContainer rootTagsContainer, IPopupNotificationsQueue popupNotificationsQueue) {
            mUndoManager = undoManager;
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mRootTagsContainer = rootTagsContainer;
            mPopupNotificationsQueue = popupNotificationsQueue;

            // The dispatcher and settings manager are not kept as fields; only the provider uses
            // them.
            mSettingsProvider = new CreateTagSettingsProvider(dispatcher, settingsManager);
        }

        /// <summary>
        /// Returns Canceled only when the check is on, a tag with this name exists, and the user
        /// gives any answer other than Yes; in every other case the tag is created under parent and
        /// wrapped in a Successful result.
        /// </summary>
        public async Task<AddTagResult> AddTagAsync(string name, ITag parent) {

            if (await mSettingsProvider.ShouldNotifyUserForDupliateTagsAsync().ConfigureAwait(false)) {
                var tagExists = await mRootTagsContainer.ExistsTagWithNameAsync(name, true).ConfigureAwait(false);
                if (tagExists)
                {
                    var result = await NotifyUserForDuplicateTagsAsync().ConfigureAwait(false);
                    // Only Yes lets the add go on, so No or any other dialog result cancels it.
                    if (result != MessageDialogResult.Yes)
                    {
                        return AddTagResult.Canceled();
                    }
                }
            }

            var tag = await mTagsManager.AddTagAsync(name, parent).ConfigureAwait(false);
            return AddTagResult.Successful(tag);
        }

        /// <summary>
        /// The deletion runs first, then the action is registered with the undo manager, and then a
        /// popup with an UNDO button is queued.
        /// </summary>
        public async Task DeleteTagAsync(ITag tag)
        {
            var action = new DeleteTagAction(mTagsManager,mItemsManager,new DeleteTagActionParams(tag));
            await action.ExecuteAsync().ConfigureAwait(false);
            mUndoManager.RegisterActionAsync(action);
            mPopupNotificationsQueue.PushNotification(PopupNotification.WithButton("TAG DELETED", "UNDO", UndoDelete));
            // Captures this action, so the popup button passes this particular deletion's
            // ActionInfo to the undo manager.
            void UndoDelete()
            {
                mUndoManager.UndoIfActionMatchesAsync(action.ActionInfo);
            }

        }

        /// <summary>
        /// Execute runs synchronously, so the returned task has already completed when this method
        /// returns.
        /// </summary>
        public async Task ChangeIconAsync(IEnumerable<ITag> tags)
        {
            var action = new ChangeTagsIconViewAction(mTagsManager, mMessageDialog, mMessageMediator,
                new ChangeTagsIconViewActionParams(tags));
            action.Execute();
        }

        public async Task ChangeColorAsync(IEnumerable<ITag> tags) {
            var action = new ChangeTagColorViewAction(mTagsManager, mMessageDialog, mMessageMediator,
                new ChangeTagColorViewActionParams(tags));
            action.Execute();
        }

        /// <summary>
        /// Shows the duplicate-name question with a don't-ask-again option. If that flag is ticked,
        /// the check is turned off for future adds whether the answer was Yes or No; the answer
        /// itself goes back to AddTagAsync unchanged.
        /// </summary>
        private async Task<MessageDialogResult> NotifyUserForDuplicateTagsAsync()
        {
            var options = MessageDialogOptions.YesNoQuestion(
                "A tag with the same name already exists.\nAre you sure you want to create\na tag with a duplicate name?", 
                MessageDialogFlagOptions.DontAskAgain());

            var result = await mMessageDialog.ShowAsync(options).ConfigureAwait(false);
            if (result.Flag)
            {
                mSettingsProvider.SetCreateTagSettingsAsync(new CreateTagSettings(false));
            }
            return result;
        }
    }

    /// <summary>
    /// Reads and writes CreateTagSettings as JSON under one fixed setting identifier, and
    /// dispatches each settings call at Normal priority.
    /// </summary>
    class CreateTagSettingsProvider {
        /// <summary>
        /// Reads and writes both use this identifier, so changing it makes any stored value
        /// unreachable.
        /// </summary>
        const ushort CreateTagSettingsIdentifier = 61;

        readonly IDispatcherService mDispatcher;
        readonly ISettingsManager mSettingsManager;

        public CreateTagSettingsProvider(IDispatcherService dispatcher, ISettingsManager settingsManager) {
            mDispatcher = dispatcher;
            mSettingsManager = settingsManager;
        }

        public Task<CreateTagSettings> GetCreateTagSettingsAsync() {
            return mDispatcher.SendWorkAsync(() => mSettingsManager.TryGetSettingValueJSON<CreateTagSettings>(
                CreateTagSettingsIdentifier, null), DispatcherPriority.Normal);
        }

        public Task SetCreateTagSettingsAsync(CreateTagSettings settings) {
            return mDispatcher.SendWorkAsync(()=> {
                mSettingsManager.SetSettingValueJSON(CreateTagSettingsIdentifier, settings);
            }, DispatcherPriority.Normal);
        }

        public async Task<bool> ShouldNotifyUserForDupliateTagsAsync() {
            var settings = await GetCreateTagSettingsAsync().ConfigureAwait(false);
            // No stored setting gives null, which yields true and turns the check on; a stored
            // CreateTagSettings(false) yields false and skips the check.
            return settings?.NotifyUserForTagsWithSameName ?? true;
        }
    }

    class CreateTagSettings {
        /// <summary>
        /// When false, AddTagAsync creates tags with duplicate names without asking.
        /// </summary>
        public bool NotifyUserForTagsWithSameName { get; set; }

        public CreateTagSettings() { }

        public CreateTagSettings(bool notifyUserForTagsWithSameName) {
            NotifyUserForTagsWithSameName = notifyUserForTagsWithSameName;
        }
    }
}
