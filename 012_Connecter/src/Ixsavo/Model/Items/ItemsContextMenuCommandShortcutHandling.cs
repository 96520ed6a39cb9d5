using System.Diagnostics.CodeAnalysis;
using Ixsavo.Model.Repositories;

namespace Ixsavo.Model.Items
{
    /// <summary>
    /// Selects whether a command also handles the application's global shortcuts.
    /// </summary>
    public enum ItemsContextMenuCommandShortcutHandling
    {
        Normal,
        HandleGlobalShortcuts
    }
}
