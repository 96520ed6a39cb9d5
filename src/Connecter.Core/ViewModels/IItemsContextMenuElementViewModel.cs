/*
 * An orderable element of an item context menu that may be hidden. It is typed as a command, a
 * command group or a visual command, and is told when the menu closes.
 */
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.ViewModels
{
    public interface IItemsContextMenuElementViewModel : IOrderable
    {
        bool IsVisible { get; }
        ItemsContextMenuElementType ElementType { get; }
        void OnContextMenuclosed();
    }

    public enum ItemsContextMenuElementType
    {
        Command,
        CommandGroup,
        VisualCommand
    }
}
