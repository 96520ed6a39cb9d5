using Connecter.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Controls
{
    /// <summary>
    /// Context menu bound to a view model whose IsContextMenuOpened flag tracks whether the menu is
    /// open.
    /// </summary>
    internal class CommonContextMenu : ContextMenu
    {
        private ICommonContextMenuViewModel ViewModel => (ICommonContextMenuViewModel)DataContext;

        public CommonContextMenu(UIElement placementTarget, ICommonContextMenuViewModel viewModel)
        {
            PlacementTarget = placementTarget;
            DataContext = viewModel;
            ItemsSource = viewModel.ContextMenuCommands;
            // TryFindResource returns null when the key is missing, so the menu then keeps its
            // default style.
            Style = Application.Current.TryFindResource("GeneralContextMenuStyle") as Style;
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);

            // Set after the base handler has run.
            ViewModel.IsContextMenuOpened = true;
        }

        protected override void OnClosed(RoutedEventArgs e)
        {
            base.OnClosed(e);

            ViewModel.IsContextMenuOpened = false;
        }
    }
}
