using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using Connecter.Model.Items;
using Connecter.ViewModels;

namespace Connecter.Views
{
    /// <summary>
    /// The items' context menu opened by the viewer windows (lightbox, image viewers) at the mouse
    /// over the element that asked for it: the commands of the items context menu view model,
    /// initialized with the command context and context-specific commands it is given. It closes
    /// through the view model's close request, Escape or a click outside, and disposes its view
    /// model on closing.
    /// </summary>
    internal class ItemsContextMenu : PlacementTargetBoundPopupContextMenu
    {
        private readonly ContextMenuView mView;

        private ItemsContextMenu(UIElement placementTarget, ItemsContextMenuCommandsData data)
        {
            CloseAutomaticaly = false;
            Placement = PlacementMode.MousePoint;
            PlacementTarget = placementTarget;

            mView = new ContextMenuView("ItemsContextMenuViewModel");
            var viewModel = (IItemsContextMenuViewModel)mView.DataContext;
            viewModel.Initialize(data.CommandContext, data.ContextSpecificCommands);
            viewModel.CloseRequest.Raised += OnCloseRequestRaisedEventHandler;
            Child = mView;
        }

        public static void Open(UIElement placementTarget, ItemsContextMenuCommandsData data)
        {
            var menu = new ItemsContextMenu(placementTarget, data);
            menu.IsOpen = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            ((IItemsContextMenuViewModel)mView.DataContext).CloseRequest.Raised -= OnCloseRequestRaisedEventHandler;
            mView.DisposeViewModel();
        }

        private void OnCloseRequestRaisedEventHandler(object sender, EventArgs e)
        {
            IsOpen = false;
        }
    }
}
