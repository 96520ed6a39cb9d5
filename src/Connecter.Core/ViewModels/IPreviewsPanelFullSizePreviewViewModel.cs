/*
 * A full-size preview that reports whether a context menu may open and builds that menu's command
 * context.
 */
using Connecter.Model.Items;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IPreviewsPanelFullSizePreviewViewModel
    {
        bool CanOpenContextMenu { get; }
        ItemsContextMenuCommandContext GetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext executionContext);
    }
}
