/*
 * Code-behind for the tags panel. The constructor attaches one tree-level drag-and-drop behavior
 * to categoriesTree. That behavior's drop advisor has its completion command bound to the view
 * model, and the behavior's target and insert-position outputs are also bound to the view model.
 * Each item of a TagsTreeViewBase is a TagTreeViewItem, which adds its own per-item behavior on
 * top. The grid handlers deselect tags and focus the grid on a click, and pass keys to the view
 * model unless the search box has focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Interactivity;
using Connecter.ViewModels;

namespace Connecter.Views
{
    public partial class TagsTreeView : UserControl
    {
        public TagsTreeView()
        {
            InitializeComponent();
            AttachTreeDragDropBehavior();
        }

        /// <summary>
        /// Tags and folders dragged over the tree are placed by the tree's behavior: the hovered
        /// tag and the insert position go to the view model's DropTarget and TargetInsertPosition,
        /// which its CompleteDropCommand reads (tags are moved there, a folder becomes tags).
        /// </summary>
        private void AttachTreeDragDropBehavior()
        {
            var dropTargetAdvisor = new DropTargetAdvisor();
            // The path goes through this control's DataContext, so the command follows later
            // DataContext changes.
            BindingOperations.SetBinding(dropTargetAdvisor, DropTargetAdvisor.CompleteDropProperty,
                                         new Binding("DataContext.CompleteDropCommand") { Source = this, Mode = BindingMode.OneWay });

            var dragDropBehavior = new TagsTreeViewDragDropBehavior
            {
                IsItemInserter = true,
                TargetItemsControl = categoriesTree
            };
            // OneWayToSource pushes the behavior's values into the view model, never the other way
            // round.
            BindingOperations.SetBinding(dragDropBehavior, TagsTreeViewDragDropBehavior.DropTargetItemDataContextProperty,
                                         new Binding("DataContext.DropTarget") { Source = this, Mode = BindingMode.OneWayToSource });
            BindingOperations.SetBinding(dragDropBehavior, TagsTreeViewDragDropBehavior.InsertPositionProperty,
                                         new Binding("DataContext.TargetInsertPosition") { Source = this, Mode = BindingMode.OneWayToSource });
            dragDropBehavior.DropTargetAdvisor = dropTargetAdvisor;
            dragDropBehavior.Attach(categoriesTree);
        }

        #region Private method

        private void OnTagsGridMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // A click on the grid clears the tag selection before focus moves.
            ViewModel.DeselectAllTags();

            // Focusing on the grid prevents disabled elements from having borders when they shouldn't
            if (!CategoriesGrid.IsFocused)
            {
                CategoriesGrid.Focus();
            }
        }

        private void OnTagsGridKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            // Keys typed in the search box are left to the search box and not passed to the view
            // model.
            if (CategoriesSearchBox.IsFocused)
            {
                return;
            }

            var vm = this.DataContext as ITagsTreeViewModel;
            vm?.OnKeyPressed(e);
        }

        private void OnTagsSearchBoxIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every visibility change, whether the search box is being shown or hidden.
            if (CategoriesSearchBox != null)
            {
                CategoriesSearchBox.Focus();
            }
        }

        private ITagsTreeViewModel ViewModel => this.DataContext as ITagsTreeViewModel;
        #endregion
    }

    public class TagsTreeViewBase : TreeView
    {
        /// <summary>
        /// Same container rule as TagTreeViewItem, so top-level tags get the per-item behavior too.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TagTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TagTreeViewItem;
        }
    }
}
