/*
 * The gallery as a whole: a thumbnail width with minimum and maximum bounds, the selected
 * repository path and items, and keyboard selection. It also holds the requests it raises for
 * select all, focusing an item, tooltip checks and scrolling an item into view.
 */
using System.Windows.Input;
using sybelio.Collections;

namespace Connecter.ViewModels
{
    public interface IGalleryViewModel
    {
        double ThumbWidth { get; set; }
        double MinThumbWidth { get; }
        double MaxThumbWidth { get; }

        IO.DirectoryPath SelectedRepositoryPath { get; }
        ObservableCollectionEx<IGalleryItemViewModel> SelectedItems { get; }

        IViewModelRequest SelectAllItemsRequest { get; }
        IViewModelRequest<IGalleryItemViewModel> FocusItemRequest { get; }
        IViewModelRequest<CanShowTooltipRequest> CanShowTooltip { get; }
        IViewModelRequest<EnsureItemIsVisibleRequest> EnsureItemIsVisibleRequest { get; }

        /// <summary>
        /// Starts a batched selection change. The returned object adds and removes items, is
        /// disposable, and has Finish to complete the batch.
        /// </summary>
        IGalleryViewModelDefferedSelection StartDifferedSelection();

        bool MoveSelectionForwardTo(IGalleryItemViewModel item);
        bool MoveSelectionBackwardTo(IGalleryItemViewModel item);

        bool OnKeyDown(KeyEventArgs e);
        KeyboardSelectionResult OnTextInput(TextCompositionEventArgs e);
    }

    public interface IGalleryViewModelDefferedSelection : System.IDisposable
    {
        void AddItemToSelection(IGalleryItemViewModel vm);
        void RemoveItemFromSelection(IGalleryItemViewModel vm);
        void Finish();
    }
    
    /// <summary>
    /// The result of typed-text selection: either nothing, or a file was found and selected.
    /// </summary>
    public enum KeyboardSelectionResult
    {
        None,
        FileFoundAndSelected,
        // The name the gallery view uses for None.
        NotHandled = None,
    }
}
