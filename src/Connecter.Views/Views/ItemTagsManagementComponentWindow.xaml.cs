/*
 * Code-behind for the item tag window, which hands the given items to the view model taken from
 * the XAML DataContext. It forwards key presses with the current modifier keys to that view model,
 * tells it when the close element is pressed, and drags the window from its header grid.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels.ItemTagsManagementComponent;

namespace Connecter.Views
{
    #region [ItemTagsManagementComponentWindow Class]
    /// <summary>
    /// Interaction logic for ItemTagsManagementComponentWindow.xaml.
    /// </summary>
    public partial class ItemTagsManagementComponentWindow : WindowBase
    {
        #region [Private fields]

        readonly IItemTagsManagementComponentViewModel mViewModel;

        #endregion
        #region [Construction]

        public ItemTagsManagementComponentWindow(IEnumerable<IBaseItem> items)
        {
            InitializeComponent();
            // This runs after InitializeComponent has loaded the XAML. If DataContext is not an
            // IItemTagsManagementComponentViewModel, the as-cast gives null and the next line
            // throws NullReferenceException.
            mViewModel = DataContext as IItemTagsManagementComponentViewModel;
            mViewModel.Initialize(items);
        }

        #endregion
        #region [Event handlers]

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            mViewModel.OnKeyDown(e.Key, Keyboard.Modifiers);
        }

        /// <summary>
        /// Being a preview (tunnelling) handler, it notifies the view model before the close
        /// element itself handles the click.
        /// </summary>
        void OnClosePreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            mViewModel.OnClosingWindow();
        }

        void OnHeaderGridMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion
    }
    #endregion
}
