/*
 * Tree view whose generated item containers are RepositoriesTreeViewItem; items that already are
 * one serve as their own container.
 */
using System.Windows;
using System.Windows.Controls;
using Connecter.ViewModels;

namespace Connecter.Views
{
  public class RepositoriesTreeViewBase : TreeView
  {
    #region Construtors
    public RepositoriesTreeViewBase()
    {
    }
    #endregion

    #region Overrides
    protected override DependencyObject GetContainerForItemOverride()
    {
      return new RepositoriesTreeViewItem();
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      return item is RepositoriesTreeViewItem;
    }
    #endregion
  }
}
