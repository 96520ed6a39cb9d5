using System;
using System.Windows;
using System.Windows.Controls;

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

  }

}
