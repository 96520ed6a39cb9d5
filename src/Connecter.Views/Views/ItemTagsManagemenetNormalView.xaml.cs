using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels;

namespace Connecter.Views {

  public partial class ItemTagsManagemenetNormalView : UserControl {

    public ItemTagsManagemenetNormalView() {
      InitializeComponent();
      IsVisibleChanged += OnIsVisibleChangedEventhHandler;
      DataContextChanged += OnDataContextChangedEventHandler;
    }

    private void OnDataContextChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e) {
      var viewModel = DataContext as Connecter.ViewModels.ItemTagsManagementComponent.IItemTagsManagementComponentViewModel;
      if (viewModel != null) {
        viewModel.FocusSearchBoxRequest.Raised += OnFocusSearchBoxRequestRaisedEventHandler;
      }
    }

    /// <summary>
    /// The short await defers focus until after the request is handled; the continuation resumes on
    /// the UI thread.
    /// </summary>
    private async void OnFocusSearchBoxRequestRaisedEventHandler(object sender, EventArgs e) {
      await System.Threading.Tasks.Task.Delay(10);
      SearchBox.Focus();
    }

    /// <summary>
    /// IsVisible is read after the delay, so a view hidden again in the meantime does not take
    /// focus.
    /// </summary>
    private async void OnIsVisibleChangedEventhHandler(object sender, DependencyPropertyChangedEventArgs e) {
      await System.Threading.Tasks.Task.Delay(10);
      if (IsVisible) {
        SearchBox.Focus();
      }
    }

    /// <summary>
    /// A click on a tag's name picks the tag: the view model then selects it globally and closes
    /// the panel. The node's IsSelected is set only here, not bound to the tree item's selection,
    /// which follows the focus (a tick on the check box would pick the tag too).
    /// </summary>
    private void OnTagNameMouseLeftButtonUpEventHandler(object sender, MouseButtonEventArgs e) {
      ((TreeNodeBaseViewModel<ITag>)((FrameworkElement)sender).DataContext).IsSelected = true;
    }

    /// <summary>
    /// Opens the tag's own menu (rename, delete, new subtag) on the clicked tag.
    /// </summary>
    private void OnTagMouseRightButtonUpEventHandler(object sender, MouseButtonEventArgs e) {
      if (CommonContextMenu.OpenOnRow((FrameworkElement)sender)) {
        e.Handled = true;
      }
    }

  }

}
