/*
 * Adds a tag context menu command that puts the selected tags on the image cataloguer's ignore
 * list. The command is offered only when the menu context holds at least one tag view. Running it
 * builds an ignore-list action from the context's tags and the shared settings provider, awaits
 * that action, and reports the outcome as a popup notification.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.ImageItemsCatalogger;
using Connecter.Model;
using Connecter.Model.Tags;
using Connecter.UI;
using Connecter.ViewModels.ItemTagsManagementComponent;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ImageItemsCatalogger
{
    [Export(typeof(ITagsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AddTagsToIgnoreListContextMenuCommand : TagsContextMenuCommandBase
    {
        private const string Title = "Add to Ignore List";

        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IImageItemsCataloggerSettingsProvider mSettingsProvider;

        public override ElementType CommandType { get { return TagsContxtMenuCommandTypes.Group1; } }

        public override double OrderingPriority { get { return TagsContextMenuCommandOrdering.AddTagsToIgnoreList; } }
        
        [ImportingConstructor]
        public AddTagsToIgnoreListContextMenuCommand
        (
            IPopupNotificationsQueue popupNotificationsQueue,
            IImageItemsCataloggerSettingsProvider settingsProvider
        )
        {
            this.mPopupNotificationsQueue = popupNotificationsQueue;
            this.mSettingsProvider = settingsProvider;
        }

        public override CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
        {
            // With an empty selection the command returns NotAvailable instead of an entry titled
            // "Add to Ignore List".
            if (ctx.TagViews.Any())
            {
                return CommandStatus.Enabled(Title);
            }
            else
            {
                return CommandStatus.NotAvailable;
            }
        }

        /// <summary>
        /// This method is async void, so failures cannot reach the caller; the catch logs them and
        /// shows an error notification instead.
        /// </summary>
        public override async void Execute(TagsContextMenuCommandContext ctx)
        {
            try
            {
                var action = new AddTagsToIgnoreListAction
                (
                    this.mSettingsProvider,
                    new AddTagsToIgnoreListActionParams(ctx.GetTags())
                );

                // ConfigureAwait(false) means the success notification may be pushed from a thread
                // other than the one that invoked the command.
                await action.ExecuteAsync().ConfigureAwait(false);
                this.mPopupNotificationsQueue.PushNotification("Tag added to ignore list successfully");
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while adding to ignore list");
                this.mPopupNotificationsQueue.PushErrorNotification("Adding tag to ignore list failed", null);
            }
        }
    }
}
