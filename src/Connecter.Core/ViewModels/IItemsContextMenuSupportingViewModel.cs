/*
 * Builds an item context menu command context from an execution context.
 */
using Connecter.Model.Items;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IItemsContextMenuSupportingViewModel
    {
        ItemsContextMenuCommandContext CreateItemsContextMenuCommandContext(ItemsContextMenuCommandExecutionContext executionContext);
    }
}
