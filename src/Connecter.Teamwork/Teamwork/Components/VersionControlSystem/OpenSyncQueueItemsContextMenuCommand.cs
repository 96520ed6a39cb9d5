using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Model.Tags;
using Connecter.UI.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Represents the command that opens the version control sync queue
    /// </summary>
    internal class OpenSyncQueueItemsContextMenuCommand : ItemsContextMenuCommandBase, IRepositoriesContextMenuCommand, ITagsContextMenuCommand
    {
        private readonly IVersionControlSyncQueuePresenterService mVersionControlSyncQueuePresenter;

        /// <summary>
        /// Declared only to satisfy the command interfaces; it is never raised here.
        /// </summary>
        public event System.EventHandler RequiresRefresh;

        /// <summary>
        /// Gets the type of the current command
        /// </summary>
        ElementType ICommonCommand.CommandType => ElementType.Emtpy;

        /// <summary>
        /// Gets the command type.
        /// </summary>
        public override ItemsContextMenuCommandType CommandType => (ItemsContextMenuCommandType)100;

        /// <summary>
        /// Gets the ordering priority.
        /// Menu items are ordered ascending by this property.
        /// </summary>
        public override double OrderingPriority => 150;

        /// <summary>
        /// Initializes a new instance of the <see cref="OpenSyncQueueItemsContextMenuCommand" /> class.
        /// </summary>
        public OpenSyncQueueItemsContextMenuCommand(
            IVersionControlSyncQueuePresenterService versionControlSyncQueuePresenter)
        {
            mVersionControlSyncQueuePresenter = versionControlSyncQueuePresenter;
        }

        /// <summary>
        /// Gets the menu item status for the specified context
        /// </summary>
        /// <param name="ctx">Context in which this command is being executed</param>
        public CommandStatus GetStatus(TagsContextMenuCommandContext ctx)
        {
            return CommandStatus.Enabled("Sync Queue");
        }

        /// <summary>
        /// Gets the menu item status for the specified context
        /// </summary>
        /// <param name="ctx">Context in which this command is being executed</param>
        public CommandStatus GetStatus(RepositoriesContextMenuCommandContext ctx)
        {
            // For repositories the entry appears only when exactly one repository is targeted; tag
            // and item menus always enable it.
            return ctx.ContainsSingleRepository
                ? CommandStatus.Enabled("Sync Queue")
                : CommandStatus.NotAvailable;
        }

        /// <summary>
        /// Gets the menu item status for the specified context
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx) => CommandStatus.Enabled("Sync Queue");

        /// <summary>
        /// Executes the command with the given context
        /// </summary>
        /// <param name="ctx">Context in which this command is being executed</param>
        public void Execute(TagsContextMenuCommandContext ctx)
        {
            OpenQueue();
        }

        /// <summary>
        /// Executes the command with the given context
        /// </summary>
        /// <param name="ctx">Context in which this command is being executed</param>
        public void Execute(RepositoriesContextMenuCommandContext ctx)
        {
            OpenQueue();
        }

        /// <summary>
        /// Implementation of the actual command (invoked when the user clicks on the menu item).
        /// </summary>
        /// <param name="ctx">The context the command is invoked in</param>
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            OpenQueue();
        }

        /// <summary>
        /// All three menu kinds route here, and none of them passes context on to the presenter.
        /// </summary>
        private void OpenQueue()
        {
            mVersionControlSyncQueuePresenter.Show();
        }

    }
}
