/*
 * A context menu's open state and its untyped list of commands.
 */
using System.Collections;

namespace Connecter.ViewModels
{
    public interface ICommonContextMenuViewModel
    {
        bool IsContextMenuOpened { get; set; }
        IEnumerable ContextMenuCommands { get; }
    }
}
