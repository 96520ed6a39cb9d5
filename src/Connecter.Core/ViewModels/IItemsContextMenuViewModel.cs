/*
 * An item context menu that is initialized with a command context and context-specific commands,
 * and raises a close request.
 */
using Connecter.Model.Items;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IItemsContextMenuViewModel
    {
        IViewModelRequest CloseRequest { get; }

        void Initialize(ItemsContextMenuCommandContext ctx, ItemsContextSpecificCommands contextSpecificCommands);
    }
}
