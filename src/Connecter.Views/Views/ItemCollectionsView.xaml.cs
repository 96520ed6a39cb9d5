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
            dragDropBehavior.DropTargetAdvisor = DropTargetAdvisor.ForDataContextOf(this);
            dragDropBehavior.Attach(CollectionsTree);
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
            dragDropBehavior.DropTargetAdvisor = DropTargetAdvisor.ForDataContextOf(element);
            behaviors.Add(dragDropBehavior);
        }

        /// <summary>
        /// Opens the collections' context menu on the clicked row: the row's view model becomes the
        /// menu's target, which the commands act on (with the selection when the row is
        /// selected). The menu closes once a command has run.
        /// </summary>
        private void OnElementMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (CommonContextMenu.OpenOnRow((FrameworkElement)sender))
                e.Handled = true;
        }
    }
}
