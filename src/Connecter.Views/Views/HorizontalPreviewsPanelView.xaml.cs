using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using Connecter.Controls;
using Connecter.Input;
using Connecter.Interactivity;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// The previews panel under the items area: its single-previews and multi-previews panes are
    /// split along the width by a <see cref="PreviewsPanelHorizontalLayoutManager"/>, whose
    /// layout the main area saves and restores with the previews panel settings. Each pane is a
    /// tab control over the view model's tabs; a tab's view is picked by
    /// <see cref="PreviewsPanelTabTemplateSelector"/> from this view's resources, and the handlers
    /// below pass the tabs' mouse and keys to their view models and open their context menus.
    /// </summary>
    public partial class HorizontalPreviewsPanelView : UserControl
    {
        public static readonly DependencyProperty HasAvailableTabsForSinglePreviewsPanelProperty =
            DependencyProperty.Register("HasAvailableTabsForSinglePreviewsPanel", typeof(bool), typeof(HorizontalPreviewsPanelView),
                                        new PropertyMetadata(false, (d, e) => ((HorizontalPreviewsPanelView)d).mLayoutManager.HasAvailableTabsForSinglePreviewsPanel = (bool)e.NewValue));

        public static readonly DependencyProperty HasAvailableTabsForMultiPreviewsPanelProperty =
            DependencyProperty.Register("HasAvailableTabsForMultiPreviewsPanel", typeof(bool), typeof(HorizontalPreviewsPanelView),
                                        new PropertyMetadata(false, (d, e) => ((HorizontalPreviewsPanelView)d).mLayoutManager.HasAvailableTabsForMultiPreviewsPanel = (bool)e.NewValue));

        private readonly PreviewsPanelHorizontalLayoutManager mLayoutManager;

        public HorizontalPreviewsPanelView()
        {
            mLayoutManager = new PreviewsPanelHorizontalLayoutManager();
            DataContextChanged += OnDataContextChangedEventHandler;
            IsVisibleChanged += OnIsVisibleChangedEventHandler;

            InitializeComponent();

            LayoutGrid.DataContext = mLayoutManager;
            // The view model tells which panes have tabs to show; the layout manager sizes them.
            SetBinding(HasAvailableTabsForSinglePreviewsPanelProperty, new Binding("HasAvailableTabsForSinglePreviewsPanel"));
            SetBinding(HasAvailableTabsForMultiPreviewsPanelProperty, new Binding("HasAvailableTabsForMultiPreviewsPanel"));
        }

        public bool HasAvailableTabsForSinglePreviewsPanel
        {
            get { return (bool)GetValue(HasAvailableTabsForSinglePreviewsPanelProperty); }
            set { SetValue(HasAvailableTabsForSinglePreviewsPanelProperty, value); }
        }

        public bool HasAvailableTabsForMultiPreviewsPanel
        {
            get { return (bool)GetValue(HasAvailableTabsForMultiPreviewsPanelProperty); }
            set { SetValue(HasAvailableTabsForMultiPreviewsPanelProperty, value); }
        }

        public void RestoreLayout(PreviewsPanelLayoutData layoutData)
        {
            mLayoutManager.RestoreLayout(layoutData);
        }

        public PreviewsPanelLayoutData GetLayout()
        {
            return mLayoutManager.GetLayout();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            mLayoutManager.SizeChanged(sizeInfo);
        }

        /// <summary>
        /// The previews panel view model (horizontal, IsVertical false) starts its sessions only
        /// while UIState says the horizontal panel is shown.
        /// </summary>
        private void OnIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            UIState.Instance.IsHrizontalPreviewsPanelVisible = (bool)e.NewValue;
        }

        private void OnDataContextChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as IPreviewsPanelMainViewModel;
            if (viewModel == null)
                return;

            mLayoutManager.SetViewModel(viewModel);
        }

        #region Tabs

        /// <summary>
        /// Mouse and keys over the interactive viewport go to its view model (the border's
        /// DataContext), as the material builder's viewport does; positions are taken relative to
        /// the border.
        /// </summary>
        private static void OnInteractiveViewport(object sender, Action<IInputEventProcessor> action)
        {
            var viewModel = ((FrameworkElement)sender).DataContext as IInputEventProcessor;
            if (viewModel != null)
                action(viewModel);
        }

        private void OnInteractiveViewportBorderMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // The border takes the keyboard focus, so the key handlers below receive the keys.
            ((UIElement)sender).Focus();
            OnInteractiveViewport(sender, vm => vm.ProcessInputEvent(MouseButtonInputEvent.MouseDown(e.ChangedButton, e.GetPosition((IInputElement)sender), e.ClickCount)));
        }

        private void OnInteractiveViewportBorderMouseUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            OnInteractiveViewport(sender, vm => vm.ProcessInputEvent(MouseButtonInputEvent.MouseUp(e.ChangedButton, e.GetPosition((IInputElement)sender), e.ClickCount)));
        }

        private void OnInteractiveViewportBorderMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            OnInteractiveViewport(sender, vm =>
            {
                var position = e.GetPosition((IInputElement)sender);
                vm.ProcessInputEvent(MouseMoveInputEvent.Create(position.X, position.Y));
            });
        }

        private void OnInteractiveViewportBorderMouseWheelEventHandler(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
            OnInteractiveViewport(sender, vm => vm.ProcessInputEvent(MouseWheelInputEvent.Create(e.Delta)));
        }

        private void OnInteractiveViewportBorderKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            OnInteractiveViewport(sender, vm => vm.ProcessInputEvent(KeyInputEvent.KeyDown(e)));
        }

        private void OnInteractiveViewportBorderKeyUpEventHandler(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            OnInteractiveViewport(sender, vm => vm.ProcessInputEvent(KeyInputEvent.KeyUp(e)));
        }

        /// <summary>
        /// The items context menu of the asset whose preview the full size tab shows.
        /// </summary>
        private void OnFullSizePreviewMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            var viewModel = ((FrameworkElement)sender).DataContext as IPreviewsPanelFullSizePreviewViewModel;
            var context = viewModel?.GetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext.ContextMenu);
            if (context != null)
            {
                ItemsContextMenu.Open((UIElement)sender, new ItemsContextMenuCommandsData(context, ItemsContextSpecificCommands.Create()));
                e.Handled = true;
            }
        }

        /// <summary>
        /// A click on an entry of a tab (a double click opens it) goes to the entry's view model
        /// before the list selects it.
        /// </summary>
        private void OnTabItemPreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var dataContext = element.DataContext;
            if (dataContext is IPreviewsPanelGalleryPreviewViewModel)
            {
                e.Handled = ((IPreviewsPanelGalleryPreviewViewModel)dataContext).OnMouseDown(e);
            }
            else if (dataContext is IPreviewsPanelExternalFileViewModel)
            {
                e.Handled = ((IPreviewsPanelExternalFileViewModel)dataContext).OnMouseDown(e);
            }
            else if (dataContext is IInputEventProcessor)
            {
                ((IInputEventProcessor)dataContext).ProcessInputEvent(MouseButtonInputEvent.MouseDown(e.ChangedButton, e.GetPosition(element), e.ClickCount));
            }
        }

        private void OnTabItemKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            var dataContext = ((FrameworkElement)sender).DataContext;
            if (dataContext is IPreviewsPanelGalleryPreviewViewModel)
            {
                e.Handled = ((IPreviewsPanelGalleryPreviewViewModel)dataContext).OnKeyDown(e);
            }
            else if (dataContext is IPreviewsPanelExternalFileViewModel)
            {
                e.Handled = ((IPreviewsPanelExternalFileViewModel)dataContext).OnKeyDown(e);
            }
            else if (dataContext is IPreviewsPanelMaterialViewModel)
            {
                e.Handled = ((IPreviewsPanelMaterialViewModel)dataContext).OnKeyDown(e);
            }
        }

        /// <summary>
        /// Keys no material took (Ctrl+V pastes the copied or cut materials).
        /// </summary>
        private void OnMaterialsListBoxKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            var viewModel = ((FrameworkElement)sender).DataContext as IPreviewsPanelMaterialsTabViewModel;
            if (viewModel != null && viewModel.OnKeyDown(e))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the context menu of the entry or of the tab under the mouse: its own commands, or
        /// the items context menu for an asset.
        /// </summary>
        private void OnContextMenuOwnerMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var dataContext = element.DataContext;
            if (dataContext is IContextMenuSupportingViewModel)
            {
                var menu = new CommonContextMenu(element, ((IContextMenuSupportingViewModel)dataContext).ContextMenuViewModel);
                menu.ItemContainerStyle = (Style)FindResource("ContextMenuItemStyle");
                menu.IsOpen = true;
                e.Handled = true;
            }
            else if (dataContext is IItemsContextMenuSupportingViewModel)
            {
                var context = ((IItemsContextMenuSupportingViewModel)dataContext).CreateItemsContextMenuCommandContext(ItemsContextMenuCommandExecutionContext.ContextMenu);
                ItemsContextMenu.Open(element, new ItemsContextMenuCommandsData(context, ItemsContextSpecificCommands.Create()));
                e.Handled = true;
            }
        }

        /// <summary>
        /// An asset entry reads its thumbnail and details once its view is loaded; it drags out
        /// its view model's data object (the selected stacked items, the archive entry).
        /// </summary>
        private void OnAssetItemLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var viewModel = element.DataContext as IPreviewsPanelAssetViewModel;
            if (viewModel != null)
                viewModel.IsViewLoaded = true;
            if (element.DataContext is IDataObjectProvider)
                AttachDragSource(element, new LazyDragSourceAdvisor());
        }

        /// <summary>
        /// A material drags the selected materials out (DragData: into a 3D program, onto a .mat
        /// tile of the gallery).
        /// </summary>
        private void OnMaterialItemLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            AttachDragSource((FrameworkElement)sender, new PreviewsPanelMaterialDragSourceAdvisor());
        }

        /// <summary>
        /// Once per entry: an entry is loaded again each time its tab is shown.
        /// </summary>
        private static void AttachDragSource(FrameworkElement element, IDragSourceAdvisor dragSourceAdvisor)
        {
            var behaviors = Interaction.GetBehaviors(element);
            if (!behaviors.OfType<DragDropBehavior>().Any())
                behaviors.Add(new DragDropBehavior { DragSourceAdvisor = dragSourceAdvisor });
        }

        private void OnAssetItemUnloadedEventHandler(object sender, RoutedEventArgs e)
        {
            var viewModel = ((FrameworkElement)sender).DataContext as IPreviewsPanelAssetViewModel;
            if (viewModel != null)
                viewModel.IsViewLoaded = false;
        }

        /// <summary>
        /// The stacks, archive and package tabs keep the selected entries in their SelectedItems.
        /// The behavior is attached before the list box makes its items (an entry the view model
        /// has selected is selected as its item is made): a selection it missed would be out of
        /// step with the list, whose in-place replace on the next click then throws.
        /// </summary>
        private void OnAssetsListBoxInitializedEventHandler(object sender, EventArgs e)
        {
            AttachMultiSelectBehavior((ListBox)sender, new ListBoxMultiSelectBehaviorForBaseViewModel(), "SelectedItems");
        }

        /// <summary>
        /// The materials tab keeps the selected materials (which copy, cut and delete act on) in
        /// its SelectedMaterials.
        /// </summary>
        private void OnMaterialsListBoxInitializedEventHandler(object sender, EventArgs e)
        {
            AttachMultiSelectBehavior((ListBox)sender, new ListBoxMultiSelectBehavior(), "SelectedMaterials");
        }

        private static void AttachMultiSelectBehavior(ListBox listBox, ListBoxMultiSelectBehavior behavior, string selectedItemsPath)
        {
            BindingOperations.SetBinding(behavior, ListBoxMultiSelectBehavior.SelectedItemsProperty, new Binding("DataContext." + selectedItemsPath) { Source = listBox });
            Interaction.GetBehaviors(listBox).Add(behavior);
        }

        #endregion // Tabs
    }
}
