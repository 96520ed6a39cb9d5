using Connecter.ViewModels;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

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

        /// <summary>
        /// Opens the menu of a row's view model (its ContextMenuViewModel) on the row, at the mouse:
        /// the row's view model becomes the menu's target, which the commands act on. The menu
        /// closes once a command has run. False when the row has no such menu.
        /// </summary>
        public static bool OpenOnRow(FrameworkElement row)
        {
            var rowViewModel = row.DataContext;
            if (rowViewModel == null)
                return false;

            var contextMenuViewModel = TypeDescriptor.GetProperties(rowViewModel)["ContextMenuViewModel"]?.GetValue(rowViewModel) as ICommonContextMenuViewModel;
            if (contextMenuViewModel == null)
                return false;

            TypeDescriptor.GetProperties(contextMenuViewModel)["Target"]?.SetValue(contextMenuViewModel, rowViewModel);

            var contextMenu = new CommonContextMenu(row, contextMenuViewModel) { Placement = PlacementMode.MousePoint };
            contextMenu.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, args) =>
                contextMenu.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => contextMenu.IsOpen = false))));
            contextMenu.IsOpen = true;
            return true;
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
