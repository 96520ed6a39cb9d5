/*
 * Chooses between Normal handling and HandleGlobalShortcuts for items context menu commands.
 */
using System.Diagnostics.CodeAnalysis;
using Connecter.Model.Repositories;

namespace Connecter.Model.Items
{
    public enum ItemsContextMenuCommandShortcutHandling
    {
        Normal,
        HandleGlobalShortcuts
    }
}
