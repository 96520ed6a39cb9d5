using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using Connecter.Controls;
using Connecter.Interactivity;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// Interaction logic for DynamicSubsetsView.xaml
    /// </summary>
    public partial class DynamicSubsetsView : UserControl
    {
        /// <summary>
        /// Konstruktor
        /// </summary>
        public DynamicSubsetsView()
        {
            // Loads the XAML.
            InitializeComponent();
            AttachListDragDropBehavior();
        }

        /// <summary>
        /// The list takes the subsets dragged in it: while a subset is dragged over another, the
        /// hovered one goes with the drag data to the view model's DragOverCommand, which swaps
        /// their places, and the drop stores the dragged subset's new place (CompleteDropCommand).
        /// </summary>
        private void AttachListDragDropBehavior()
        {
            var dropTargetAdvisor = DropTargetAdvisor.ForDataContextOf(this);

            var dragDropBehavior = new ItemsControlDragDropBehavior { ItemsControl = SubsetsList };
            BindingOperations.SetBinding(dragDropBehavior, ItemsControlDragDropBehavior.DragOverProperty,
                                         new Binding("DataContext.DragOverCommand") { Source = this, Mode = BindingMode.OneWay });
            dragDropBehavior.DropTargetAdvisor = dropTargetAdvisor;
            dragDropBehavior.Attach(SubsetsList);
        }

        /// <summary>
        /// Every subset row is a drag source for its subset (its view model provides the data),
        /// except while its name is being edited.
        /// </summary>
        private void OnSubsetLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var behaviors = Interaction.GetBehaviors(element);
            if (behaviors.OfType<DragDropBehavior>().Any())
                return;

            behaviors.Add(new DragDropBehavior(() => !element.IsKeyboardFocusWithin, DropEventsPropagationMode.Default)
            {
                DragSourceAdvisor = new LazyDragSourceAdvisor()
            });
        }

        /// <summary>
        /// Opens the subsets' context menu on the clicked row, as the collections panel does: the
        /// row's view model becomes the menu's target, which the commands act on. The menu closes
        /// once a command has run.
        /// </summary>
        private void OnSubsetMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (CommonContextMenu.OpenOnRow((FrameworkElement)sender))
                e.Handled = true;
        }
    }
}
