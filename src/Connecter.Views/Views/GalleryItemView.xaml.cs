using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Interactivity;
using Connecter.Markup.Converters;
using Connecter.Model.Items;
using Connecter.ViewModels;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Views
{
    /// <summary>
    /// Gallery tile view (the gallery's item template, over a GalleryItemViewModel or a
    /// GalleryItemsStackViewModel): it loads the thumbnail while it is shown, hands its mouse to
    /// the view model, opens the items context menu on right-click and drags the selection out.
    /// Holds the icon factory its tiles and converters share.
    /// </summary>
    public partial class GalleryItemView : UserControl, IGalleryItemView
    {
        public static readonly GalleryItemIconFactory IconFactory = new GalleryItemIconFactory();

        private readonly ICommand mEnterDropModeCommand;
        private readonly ICommand mLeaveDropModeCommand;
        private DragDropBehavior mDragDropBehavior;
        private bool mSelectAloneOnMouseUp;

        public GalleryItemView()
        {
            InitializeComponent();

            mEnterDropModeCommand = new DelegateCommand<IDataObject>(data => ViewModel?.EnterDropMode(data));
            mLeaveDropModeCommand = new DelegateCommand<object>(data => ViewModel?.LeaveDropMode());

            DataContextChanged += OnDataContextChangedEventHandler;
            Loaded += OnLoadedEventHandler;
            Unloaded += OnUnloadedEventHandler;
        }

        private IGalleryItemViewModel ViewModel
        {
            get { return DataContext as IGalleryItemViewModel; }
        }

        #region IGalleryItemView

        /// <summary>
        /// The whole gallery selection, as the view model builds it.
        /// </summary>
        public DataObject GetDragData()
        {
            return ViewModel?.GetDragData();
        }

        /// <summary>
        /// A copy of the thumbnail, with the number of dragged tiles when there are several.
        /// </summary>
        public FrameworkElement GetDragFeedbackElement()
        {
            var image = CaptureFremeworkElementIntoImageConverter.Convert(thumbnailImage);
            var viewModel = ViewModel;
            if (image == null || viewModel == null || viewModel.SelectedItemsCount < 2)
            {
                return image;
            }

            var grid = new Grid();
            grid.Children.Add(image);
            grid.Children.Add(new TextBlock
            {
                Text = viewModel.SelectedItemsCount.ToString(),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(4)
            });
            return grid;
        }

        #endregion

        #region Mouse

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (ViewModel != null)
                ViewModel.IsMouseOver = true;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (ViewModel != null)
                ViewModel.IsMouseOver = false;
        }

        /// <summary>
        /// A double click opens the item (its double-click command) or the stack. A press on a
        /// tile of a selection of several keeps the selection (the list box would select the tile
        /// alone), so that all of it can be dragged; the release selects the tile alone.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            var viewModel = ViewModel;
            if (viewModel == null)
                return;

            viewModel.OnMouseLeftButtonDown(e);
            mSelectAloneOnMouseUp = !e.Handled && e.ClickCount == 1 && Keyboard.Modifiers == ModifierKeys.None && viewModel.IsSelected && viewModel.SelectedItemsCount > 1;
            if (mSelectAloneOnMouseUp)
                e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ViewModel?.OnMouseLeftButtonUp(e);

            if (mSelectAloneOnMouseUp)
            {
                mSelectAloneOnMouseUp = false;
                var listBox = ItemsControl.ItemsControlFromItemContainer(ItemsControl.ContainerFromElement(null, this)) as ListBox;
                if (listBox != null)
                    listBox.SelectedItem = DataContext;
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.ChangedButton == MouseButton.Middle)
                ViewModel?.OnMouseMiddleButtonDown(e);
        }

        /// <summary>
        /// Shift+wheel steps through the item's previews instead of scrolling the gallery.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (ViewModel != null && ViewModel.OnMouseWheel(e))
                e.Handled = true;
        }

        /// <summary>
        /// The right button has selected the tile (ListBoxItem) on its way down; the menu works on
        /// this tile and the selection.
        /// </summary>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            var context = ViewModel?.GetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext.ContextMenu);
            if (context != null)
            {
                ItemsContextMenu.Open(this, new ItemsContextMenuCommandsData(context, ItemsContextSpecificCommands.Create()));
                e.Handled = true;
            }
        }

        #endregion

        #region Lifetime

        /// <summary>
        /// The renderer label is bound to the view model it is made for.
        /// </summary>
        private void OnDataContextChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            fileRendererLabelHost.Content = e.NewValue == null ? null : GalleryItemFileFormatDataLabelFactory.CreateFileRendererLabel(e.NewValue);
        }

        /// <summary>
        /// The gallery's panel only keeps the tiles in view, so a tile that comes into view
        /// initializes its view model and loads its thumbnail.
        /// </summary>
        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var viewModel = ViewModel;
            if (viewModel == null)
                return;

            if (!viewModel.IsInitialized)
                viewModel.Initialize();
            viewModel.LoadThumbnail();

            AttachDragDropBehavior();
        }

        private void OnUnloadedEventHandler(object sender, RoutedEventArgs e)
        {
            if (mDragDropBehavior != null)
            {
                mDragDropBehavior.Detach();
                mDragDropBehavior = null;
            }

            var viewModel = ViewModel;
            if (viewModel != null)
            {
                viewModel.IsMouseOver = false;
                viewModel.CancelUnfinishedThumbnailLoading();
            }
        }

        /// <summary>
        /// Drags the selection out while the view model allows it, and takes the files, images and
        /// materials its CompleteDropCommand accepts.
        /// </summary>
        private void AttachDragDropBehavior()
        {
            if (mDragDropBehavior != null)
                return;

            var dropTargetAdvisor = new DropTargetAdvisor
            {
                EnterDropMode = mEnterDropModeCommand,
                LeaveDropMode = mLeaveDropModeCommand
            };
            BindingOperations.SetBinding(dropTargetAdvisor, DropTargetAdvisor.CompleteDropProperty, new Binding("CompleteDropCommand")
            {
                Source = DataContext,
                Mode = BindingMode.OneWay
            });

            var dragDropBehavior = new DragDropBehavior(() => ViewModel != null && ViewModel.CanDragDrop, DropEventsPropagationMode.Default);
            dragDropBehavior.DragSourceAdvisor = new GalleryItemViewDragSourceAdvisor(this);
            dragDropBehavior.DropTargetAdvisor = dropTargetAdvisor;
            dragDropBehavior.Attach(this);

            mDragDropBehavior = dragDropBehavior;
        }

        #endregion
    }
}
