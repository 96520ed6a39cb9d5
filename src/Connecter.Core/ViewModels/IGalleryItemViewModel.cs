/*
 * One gallery tile, either an item or a stack, with preview images inherited from
 * IPreviewContainingViewModel. It covers selection and hover state, drag data and drop feedback,
 * and thumbnail loading from source or cache with cancellation. It also builds context menu
 * command contexts and handles keyboard and mouse input.
 */
using System.Windows;
using System.Windows.Input;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IGalleryItemViewModel : IPreviewContainingViewModel
    {
        GalleryItemViewType ViewType { get; }
        bool IsInitialized { get; }
        ushort ItemTypeId { get; }
        string Title { get; }
        bool ShowSubstanceLogo { get; }

        [CanBeNull]
        IImagePreview MainImagePreview { get; }

        bool IsSelected { get; set; }

        bool IsLastSelected { get; set; }

        int SelectedItemsCount { get; }
        GalleryThumbSize Size { get; }
        bool CanDragDrop { get; }

        bool IsMouseOver { get; set; }

        DataObject GetDragData();
        void EnterDropMode([CanBeNull] IDataObject data);
        void LeaveDropMode();
        DropFeedbackInfo GetDropFeedback(ModifierKeys modifierKeys);

        void Initialize();
        void LoadThumbnail();
        void LoadThumbnailFromCache();
        void CancelUnfinishedThumbnailLoading();

        ItemsContextMenuCommandContext GetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext contextMenu);

        /// <summary>
        /// The key and wheel handlers return a bool, while the mouse button handlers return
        /// nothing.
        /// </summary>
        bool OnKeyDown(KeyEventArgs e);
        bool OnKeyUp(KeyEventArgs e);

        void OnMouseLeftButtonDown(MouseButtonEventArgs e);
        void OnMouseLeftButtonUp(MouseButtonEventArgs e);

        void OnMouseMiddleButtonDown(MouseButtonEventArgs e);

        bool OnMouseWheel(MouseWheelEventArgs e);
    }
}
