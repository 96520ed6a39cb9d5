/*
 * Binds a context menu command's global shortcuts to the gallery selection. The constructor keeps
 * only the shortcuts marked for global handling. Handle then runs the command by id on the
 * selected gallery item that holds the last selected result, with the key-press execution context.
 */
namespace Connecter.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Input;
    using Model;
    using Model.Items;

    internal class ItemsContextMenuCommandGlobalShortcutHandler : IKeyCombinationHandler
    {
        private readonly GalleryViewModel mGalleryViewModel;
        private readonly IItemsContextMenuCommandBase mCommand;

        public IEnumerable<KeyCombination> KeyCombinations { get; private set; }

        public ItemsContextMenuCommandGlobalShortcutHandler(GalleryViewModel galleryViewModel, IItemsContextMenuCommandBase command)
        {
            mGalleryViewModel = galleryViewModel;
            mCommand = command;

            // Filtered once and materialized here, so later changes to the command's
            // configurations are not reflected.
            KeyCombinations = command.ShortcutConfigurations
                .Where(s => s.ShortcutHandling == ItemsContextMenuCommandShortcutHandling.HandleGlobalShortcuts)
                .Select(s => s.Shortcut)
                .ToArray();
        }

        public void Handle()
        {
            // Nothing happens when there is no selection, when the last selected element is not an
            // ItemSupplyResult, or when no selected item contains it.
            if (mGalleryViewModel.ItemsSelection.HasSelectedItems)
            {
                ItemSupplyResult lastSelectedResult = mGalleryViewModel.ItemsSelection.LastSelectedElement as ItemSupplyResult;

                if (lastSelectedResult != null)
                {
                    // Only GalleryItemViewModel instances are searched. If several contain the
                    // result, the first in selection order is used.
                    var lastSelectedVM = mGalleryViewModel.SelectedItems.OfType<GalleryItemViewModel>().FirstOrDefault(s => s.ContainsItem(lastSelectedResult.Result));
                    if (lastSelectedVM != null)
                        mGalleryViewModel.ExecuteContextMenuCommandOnItemsSelection(mCommand.ID, lastSelectedVM, ItemsContextMenuCommandExecutionContext.KeyPress);
                }
            }
        }
    }
}
