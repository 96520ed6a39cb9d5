using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Interactivity;
using Connecter.ViewModels;

namespace Connecter.Views
{
  /// <summary>
  /// Interaction logic for RepositoriesTreeView.xaml
  /// </summary>
  public partial class RepositoriesTreeView : UserControl
  {
    /// <summary>
    /// Null when the DataContext is not a tree view model, and the handlers then skip the model.
    /// </summary>
    private IRepositoriesTreeViewModel ViewModel
    {
      get { return DataContext as IRepositoriesTreeViewModel; }
    }

    #region Construtors

    public RepositoriesTreeView()
    {
      InitializeComponent();
      AttachTreeDragDropBehavior();
    }

    #endregion

    /// <summary>
    /// Drops on the tree itself (not on one of its folders, whose items handle their own drops)
    /// go to the view model's CompleteDropCommand, which adds dropped folders as root folders.
    /// </summary>
    private void AttachTreeDragDropBehavior()
    {
      var dropTargetAdvisor = new DropTargetAdvisor();
      BindingOperations.SetBinding(dropTargetAdvisor, DropTargetAdvisor.CompleteDropProperty,
                                   new Binding("DataContext.CompleteDropCommand") { Source = this, Mode = BindingMode.OneWay });

      var dragDropBehavior = new RepositoriesTreeViewDragDropBehavior();
      dragDropBehavior.DropTargetAdvisor = dropTargetAdvisor;
      dragDropBehavior.Attach(reposTree);

      reposTree.AddHandler(System.Windows.DragDrop.DragEnterEvent, new DragEventHandler(OnReposTreeDragEventHandler), true);
      reposTree.AddHandler(System.Windows.DragDrop.DragOverEvent, new DragEventHandler(OnReposTreeDragEventHandler), true);
      reposTree.AddHandler(System.Windows.DragDrop.DropEvent, new DragEventHandler(OnReposTreeDragEventHandler), true);
    }

    /// <summary>
    /// A folder added as root folder stays where it is, so a drop on the tree itself (not on a
    /// folder item) reports Copy to the drag source rather than the behavior's Move: Explorer is
    /// not told that the folder was moved away.
    /// </summary>
    private void OnReposTreeDragEventHandler(object sender, DragEventArgs e)
    {
      if ( e.Effects != DragDropEffects.None
           && ItemsControl.ContainerFromElement(reposTree, e.OriginalSource as DependencyObject) == null )
      {
        e.Effects = DragDropEffects.Copy;
      }
    }

    #region Event handlers

    /// <summary>
    /// Clicking focuses the grid so that key presses reach its KeyDown handler and the view model.
    /// </summary>
    private void OnRepositoriesGridMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
    {
      if ( !RepositoriesGrid.IsFocused )
      {
        RepositoriesGrid.Focus();
      }

      var viewModel = ViewModel;
      if ( viewModel != null )
      {
        viewModel.OnMouseDown( e );
      }
    }

    private void OnRepositoriesGridKeyDownEventHandler(object sender, KeyEventArgs e)
    {
      // Keys typed into the search box are not forwarded to the tree's view model.
      if ( RepositoriesSearchrBox.IsFocused )
      {
        return;
      }

      var viewModel = ViewModel;
      if ( viewModel != null )
      {
        viewModel.OnKeyPressed( e );
      }
    }

    /// <summary>
    /// Focuses the search box on every visibility change, whether it is shown or hidden.
    /// </summary>
    private void OnRepositoriesSearchrBoxIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ( RepositoriesSearchrBox != null )
      {
        RepositoriesSearchrBox.Focus();
      }
    }

    #endregion
  }
}
