using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Common;
using Connecter.Controls;
using Connecter.ViewModels;
using sybelio.Diagnostics;

namespace Connecter.Views
{
    public partial class GlobalSearchView : GlobalSearchTextBox
    {
        /// <summary>
        /// Focus requests are wired on Loaded rather than here because the DataContext is read
        /// there.
        /// </summary>
        public GlobalSearchView()
        {
            this.InitializeComponent();
            this.Loaded += OnLoadedEventHandler;
        }
        
        
        /// <summary>
        /// The search box keeps the keyboard focus while its options are clicked, and a list box
        /// item selects itself only when it takes the focus: the clicked scope is selected here.
        /// </summary>
        private void OnSearchModesPreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            var item = ItemsControl.ContainerFromElement((ListBox)sender, (DependencyObject)e.OriginalSource) as ListBoxItem;
            if (item != null)
            {
                item.IsSelected = true;
            }
        }

        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not an IMainAreaViewModel, no focus requests are wired and the
            // box ignores them.
            var mainArea = this.DataContext as IMainAreaViewModel;

            if (mainArea != null)
            {
                mainArea.FocusSearchBoxRequest.Raised += delegate {
                    this.GlobalSearchBox.Focus();
                };

                mainArea.UnfocusSearchBoxRequest.Raised += delegate
                {
                    // Only acts while the box holds focus, so an unfocus request never takes focus
                    // away from another element.
                    if (this.GlobalSearchBox.IsFocused)
                    {
                        //the textbox has the focus. Give it to the previous element
                        var request = new TraversalRequest(FocusNavigationDirection.Previous);
                        this.GlobalSearchBox.MoveFocus(request);
                    }
                };
            }
        }
    }
}
