using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model
{
    /// <summary>Used for informing UI that item previews' order was changed in the database.</summary>
    public class ItemPreviewsOrderingChangedMessage : IMessage
    {
        /// <summary>Item.</summary>
        public IBaseItem Item { get; private set; }

        /// <summary>Changes information.</summary>
        public IEnumerable<ItemPreviewPositionChange> Changes { get; private set; }

        /// <summary>Command context of the operation.</summary>
        public IWorkspaceCommandContext CommandContext { get; private set; }

        /// <summary>Initializes instance of <see cref="ItemPreviewsOrderingChangedMessage"/> class.</summary>
        /// <param name="cmdContext">Command context.</param>
        /// <param name="item">Item that contains previews.</param>
        /// <param name="changes">Changes to order of previews.</param>
        public ItemPreviewsOrderingChangedMessage(IWorkspaceCommandContext cmdContext, IBaseItem item, IEnumerable<ItemPreviewPositionChange> changes)
        {
            // Changes is kept exactly as passed. If it is a lazy query, it is evaluated again
            // every time it is enumerated.
            CommandContext = cmdContext;
            Item = item;
            Changes = changes;
        }
    }
}
