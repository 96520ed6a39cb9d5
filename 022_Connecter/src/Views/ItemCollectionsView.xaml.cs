using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;
using Connecter.Controls;
using Connecter.Interactivity;
using Connecter.Model;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for ItemCollectionsView.xaml
    /// </summary>
    public partial class ItemCollectionsView : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public ItemCollectionsView()
        {
            // Loads the XAML.
            InitializeComponent();
            AttachPanelDragDropBehavior();
        }

        /// <summary>
        /// Drops on the tree's free space (not on a collection or group, which handle their own
        /// drops first) go to the collections view model: grouped collections dropped there are
        /// ungrouped.
        /// </summary>
        private void AttachPanelDragDropBehavior()
        {
            var dragDropBehavior = new TreeViewDragDropBehavior();
            dragDropBehavior.DropTargetAdvisor = CreateDropTargetAdvisor(this);
            dragDropBehavior.Attach(CollectionsTree);
        }

        /// <summary>
        /// The drop commands of the element's data context (a DropHandlingViewModelBase), followed
        /// through the element, so they follow a DataContext change.
        /// </summary>
        private static DropTargetAdvisor CreateDropTargetAdvisor(FrameworkElement element)
        {
            var dropTargetAdvisor = new DropTargetAdvisor();
            BindingOperations.SetBinding(dropTargetAdvisor, DropTargetAdvisor.EnterDropModeProperty,
                                         new Binding("DataContext.EnterDropModeCommand") { Source = element, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(dropTargetAdvisor, DropTargetAdvisor.LeaveDropModeProperty,
                                         new Binding("DataContext.LeaveDropModeCommand") { Source = element, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(dropTargetAdvisor, DropTargetAdvisor.CompleteDropProperty,
                                         new Binding("DataContext.CompleteDropCommand") { Source = element, Mode = BindingMode.OneWay });
            return dropTargetAdvisor;
        }

        /// <summary>
        /// Every collection and group row becomes a drop target for its view model (items dragged
        /// from the gallery onto a collection, collections onto a group); a collection row is also
        /// a drag source for the selected collections (its view model provides the data), except
        /// while its name is being edited.
        /// </summary>
        private void OnElementLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var behaviors = Interaction.GetBehaviors(element);
            if (behaviors.OfType<DragDropBehavior>().Any())
                return;

            var dragDropBehavior = new DragDropBehavior(() => !element.IsKeyboardFocusWithin, DropEventsPropagationMode.Default);
            if (element.DataContext is IDataObjectProvider)
                dragDropBehavior.DragSourceAdvisor = new LazyDragSourceAdvisor();
            dragDropBehavior.DropTargetAdvisor = CreateDropTargetAdvisor(element);
            behaviors.Add(dragDropBehavior);
        }

        /// <summary>
        /// Opens the collections' context menu on the clicked row: the row's view model becomes the
        /// menu's target, which the commands act on (with the selection when the row is
        /// selected). The menu closes once a command has run.
        /// </summary>
        private void OnElementMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var elementViewModel = element.DataContext;
            if (elementViewModel == null)
                return;

            var contextMenuViewModel = TypeDescriptor.GetProperties(elementViewModel)["ContextMenuViewModel"]?.GetValue(elementViewModel) as ICommonContextMenuViewModel;
            if (contextMenuViewModel == null)
                return;

            TypeDescriptor.GetProperties(contextMenuViewModel)["Target"]?.SetValue(contextMenuViewModel, elementViewModel);

            var contextMenu = new CommonContextMenu(element, contextMenuViewModel) { Placement = PlacementMode.MousePoint };
            contextMenu.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, args) =>
                contextMenu.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => contextMenu.IsOpen = false))));
            contextMenu.IsOpen = true;
            e.Handled = true;
        }
    }
}
