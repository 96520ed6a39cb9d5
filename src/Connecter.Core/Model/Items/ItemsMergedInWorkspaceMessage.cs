using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>Used for informing UI that items were merged.</summary>   
    public sealed class ItemsMergedInWorkspaceMessage : IMessage
    {
        /// <summary>Gets workspace command context.</summary>
        public IWorkspaceCommandContext CommandContext { get; private set; }

        /// <summary>Gets source item that was merged (thus deleted).</summary>
        public ItemEntity SourceItem { get; private set; }

        /// <summary>Gets target item.</summary>
        public ItemEntity TargetItem { get; private set; }

        /// <summary>Initializes instance of <see cref="ItemsMergedInWorkspaceMessage"/> class.</summary>
        /// <param name="commandContext">Command context.</param>
        /// <param name="sourceItem">Source item.</param>
        /// <param name="targetItem">Target item.</param>
        public ItemsMergedInWorkspaceMessage(IWorkspaceCommandContext commandContext, ItemEntity sourceItem, ItemEntity targetItem)
        {
            // According to SourceItem's documentation, the source item has already been deleted by
            // the merge, so its entity should be used only for the values it still holds.
            CommandContext = commandContext;
            SourceItem = sourceItem;
            TargetItem = targetItem;
        }
    }
}
