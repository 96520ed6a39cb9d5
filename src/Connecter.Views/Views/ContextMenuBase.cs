using Connecter.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Connecter.Views {
    /// <summary>
    /// The content is a new view and view model created by name on each open. TTarget is the
    /// DataContext type expected on the placement target.
    /// </summary>
    internal abstract class ContextMenuBase<TViewModel, TTarget> : PlacementTargetBoundPopupContextMenu where TTarget : class {
        private ContextMenuView mView;
        private readonly string mContextMenuViewModelName;

        public ContextMenuBase(string contextMenuViewModelName) {
            // Button releases do not close this menu. It closes through the view model's
            // CloseRequest, Escape or a click outside.
            CloseAutomaticaly = false;
            Placement = PlacementMode.MousePoint;
            mContextMenuViewModelName = contextMenuViewModelName;
        }

        protected override void OnOpened(EventArgs e) {
            base.OnOpened(e);
            // Without a placement target no view is created. OnClosed then skips the notification
            // and FreeView copes with the null view.
            if (PlacementTarget != null) {
                CreateView();
                OnTarget(target => {
                    mView.ContextMenuViewModel<TTarget>().ContextMenuOpened(target);
                });
            }
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            if (PlacementTarget != null && mView != null) {
                OnTarget(target => {
                    mView.ContextMenuViewModel<TTarget>().ContextMenuClosed(target);
                });
            }
            // The view model is disposed on every close, so each open starts from a fresh one.
            FreeView();
        }

        private void CreateView() {
            mView = new ContextMenuView(mContextMenuViewModelName);
            mView.ContextMenuViewModel<TTarget>().CloseRequest.Raised += OnCloseRequestRaisedEventHandler;
            Child = mView;
        }

        private void FreeView() {
            if (mView != null) {
                mView.ContextMenuViewModel<TTarget>().CloseRequest.Raised -= OnCloseRequestRaisedEventHandler;
                mView.DisposeViewModel();
            }
            mView = null;
            Child = null;
        }

        /// <summary>
        /// The action runs only when the target is a FrameworkElement whose DataContext is a
        /// TTarget. Otherwise nothing happens.
        /// </summary>
        private void OnTarget(Action<TTarget> action) {
            var element = PlacementTarget as FrameworkElement;
            if (element != null) {
                var target = element.DataContext as TTarget;
                if (target != null) {
                    action(target);
                }
            }
        }

        private void OnCloseRequestRaisedEventHandler(object sender, EventArgs e) {
            IsOpen = false;
        }
    }
}
