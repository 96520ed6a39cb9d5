/*
 * Holds application-wide UI flags such as panel visibility, mouse-over state and arrangement
 * options, reached through a shared static instance. Every property follows one setter pattern: it
 * returns early when the value is unchanged, and otherwise stores the value and notifies through
 * the NotifyingPropertyChangeObject base. Most setters call OnPropertyChanging before the store
 * and OnPropertyChanged after it, but three call only OnPropertyChanged. Nothing here links the
 * flags to one another, so callers must enforce any combined rules themselves.
 */
using sybelio.ComponentModel;

namespace Connecter
{
    public class UIState : NotifyingPropertyChangeObject
    {
        /// <summary>
        /// Created once during type initialization. The class keeps the implicit public
        /// constructor, so separate instances can exist, and changes made to them are not seen by
        /// code that reads Instance.
        /// </summary>
        public static readonly UIState Instance = new UIState();

        /// <summary>
        /// Backing fields, each read and written only through its matching property. All of them
        /// start as false.
        /// </summary>
        private bool mIsFileDetailsPanelVisible;

        private bool mIsManageExternalFilesButtonVisible;

        private bool mIsManageExternalFilesWindowVisible;

        private bool mIsItemFiltersMenuVisible;

        private bool mIsRepositoriesContextMenuVisible;

        private bool mIsMouseOverRepositoriesPanel;

        private bool mIsMouseOverTagsPanel;

        private bool mIsMouseOverItemsArea;

        private bool mIsDragSelectOverMultipleItemsEnabled;

        private bool mGroupByTypeWhenArranging;

        private bool mIsVerticalPreviewsPanelVisible;

        private bool mIsHrizontalPreviewsPanelVisible;

        private bool mShowMaterialBuilder;

        public bool IsFileDetailsPanelVisible
        {
            get => mIsFileDetailsPanelVisible;
            set
            {
                // Because of this equality guard, setting the current value again raises no
                // notifications.
                if (mIsFileDetailsPanelVisible == value)
                    return;
                // This is called before the field is written, so anything it runs that reads the
                // getter still sees the old value. OnPropertyChanged runs after the write and sees
                // the new value.
                OnPropertyChanging(nameof(IsFileDetailsPanelVisible));
                mIsFileDetailsPanelVisible = value;
                OnPropertyChanged(nameof(IsFileDetailsPanelVisible));
            }
        }

        public bool IsManageExternalFilesButtonVisible
        {
            get => mIsManageExternalFilesButtonVisible;
            set
            {
                if (mIsManageExternalFilesButtonVisible == value)
                    return;
                OnPropertyChanging(nameof(IsManageExternalFilesButtonVisible));
                mIsManageExternalFilesButtonVisible = value;
                OnPropertyChanged(nameof(IsManageExternalFilesButtonVisible));
            }
        }

        /// <summary>
        /// Separate from IsManageExternalFilesButtonVisible. Setting one does not change the other.
        /// </summary>
        public bool IsManageExternalFilesWindowVisible
        {
            get => mIsManageExternalFilesWindowVisible;
            set
            {
                if (mIsManageExternalFilesWindowVisible == value)
                    return;
                OnPropertyChanging(nameof(IsManageExternalFilesWindowVisible));
                mIsManageExternalFilesWindowVisible = value;
                OnPropertyChanged(nameof(IsManageExternalFilesWindowVisible));
            }
        }

        public bool IsItemFiltersMenuVisible
        {
            get => mIsItemFiltersMenuVisible;
            set
            {
                if (mIsItemFiltersMenuVisible == value)
                    return;
                OnPropertyChanging(nameof(IsItemFiltersMenuVisible));
                mIsItemFiltersMenuVisible = value;
                OnPropertyChanged(nameof(IsItemFiltersMenuVisible));
            }
        }

        public bool IsRepositoriesContextMenuVisible
        {
            get => mIsRepositoriesContextMenuVisible;
            set
            {
                if (mIsRepositoriesContextMenuVisible == value)
                    return;
                OnPropertyChanging(nameof(IsRepositoriesContextMenuVisible));
                mIsRepositoriesContextMenuVisible = value;
                OnPropertyChanged(nameof(IsRepositoriesContextMenuVisible));
            }
        }

        /// <summary>
        /// The three mouse-over flags are independent, so several can be true at once if callers
        /// set them that way.
        /// </summary>
        public bool IsMouseOverRepositoriesPanel
        {
            get => mIsMouseOverRepositoriesPanel;
            set
            {
                if (mIsMouseOverRepositoriesPanel == value)
                    return;
                OnPropertyChanging(nameof(IsMouseOverRepositoriesPanel));
                mIsMouseOverRepositoriesPanel = value;
                OnPropertyChanged(nameof(IsMouseOverRepositoriesPanel));
            }
        }

        public bool IsMouseOverTagsPanel
        {
            get => mIsMouseOverTagsPanel;
            set
            {
                if (mIsMouseOverTagsPanel == value)
                    return;
                OnPropertyChanging(nameof(IsMouseOverTagsPanel));
                mIsMouseOverTagsPanel = value;
                OnPropertyChanged(nameof(IsMouseOverTagsPanel));
            }
        }

        public bool IsMouseOverItemsArea
        {
            get => mIsMouseOverItemsArea;
            set
            {
                if (mIsMouseOverItemsArea == value)
                    return;
                OnPropertyChanging(nameof(IsMouseOverItemsArea));
                mIsMouseOverItemsArea = value;
                OnPropertyChanged(nameof(IsMouseOverItemsArea));
            }
        }

        public bool IsDragSelectOverMultipleItemsEnabled
        {
            get => mIsDragSelectOverMultipleItemsEnabled;
            set
            {
                // Unlike most properties here, this setter calls only OnPropertyChanged. Listeners
                // that rely on OnPropertyChanging get no notice before this value changes.
                if (mIsDragSelectOverMultipleItemsEnabled == value)
                    return;
                mIsDragSelectOverMultipleItemsEnabled = value;
                OnPropertyChanged(nameof(IsDragSelectOverMultipleItemsEnabled));
            }
        }

        public bool GroupByTypeWhenArranging
        {
            get => mGroupByTypeWhenArranging;
            set
            {
                // As with IsDragSelectOverMultipleItemsEnabled, only OnPropertyChanged is called
                // here.
                if (mGroupByTypeWhenArranging == value)
                    return;
                mGroupByTypeWhenArranging = value;
                OnPropertyChanged(nameof(GroupByTypeWhenArranging));
            }
        }

        /// <summary>
        /// Independent of IsHrizontalPreviewsPanelVisible. No code here prevents both from being
        /// true at the same time.
        /// </summary>
        public bool IsVerticalPreviewsPanelVisible
        {
            get => mIsVerticalPreviewsPanelVisible;
            set
            {
                if (mIsVerticalPreviewsPanelVisible == value)
                    return;
                OnPropertyChanging(nameof(IsVerticalPreviewsPanelVisible));
                mIsVerticalPreviewsPanelVisible = value;
                OnPropertyChanged(nameof(IsVerticalPreviewsPanelVisible));
            }
        }

        public bool IsHrizontalPreviewsPanelVisible
        {
            get => mIsHrizontalPreviewsPanelVisible;
            set
            {
                if (mIsHrizontalPreviewsPanelVisible == value)
                    return;
                OnPropertyChanging(nameof(IsHrizontalPreviewsPanelVisible));
                mIsHrizontalPreviewsPanelVisible = value;
                OnPropertyChanged(nameof(IsHrizontalPreviewsPanelVisible));
            }
        }

        public bool ShowMaterialBuilder
        {
            get => mShowMaterialBuilder;
            set
            {
                // This setter also calls only OnPropertyChanged, with no OnPropertyChanging before
                // the store.
                if (mShowMaterialBuilder == value)
                    return;
                mShowMaterialBuilder = value;
                OnPropertyChanged(nameof(ShowMaterialBuilder));
            }
        }
    }
}
