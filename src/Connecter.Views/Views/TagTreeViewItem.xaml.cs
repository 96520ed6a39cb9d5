/*
 * A WPF tree item for one tag. It takes its tag view model from DataContext, forwards that model's
 * focus and bring-into-view requests, and attaches a per-item drag-and-drop behavior after each
 * load. The view model is picked up on DataContext changes, and again on load if unloading cleared
 * it. Unloading detaches the behavior, unsubscribes the handlers and clears all bindings. Nested
 * items are created as this type too, so every level gets the same handling. Each load builds a
 * drop advisor whose enter command is executable only for data that advisor accepts, and whose
 * completion is bound to the view model's CompleteDropCommand.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Threading;
using Connecter.Interactivity;
using Connecter.ViewModels;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.Views
{
    public class TagTreeViewItem : TreeViewItemEx
    {
        private TagTreeViewItemDragDropBehavior mDragDropBehavior;
        private ICommand mEnterDropModeCommand;
        private ICommand mLeaveDropModeCommand;

        #region Commands
        private void EnterDropModeAction(DataObject obj)
        {
        }

        /// <summary>
        /// Returns false until the behavior exists, which means before the post-load initialization
        /// or after unloading; after that, the behavior's drop advisor decides.
        /// </summary>
        private bool CanEnterDropMode(DataObject obj)
        {
            if (this.mDragDropBehavior == null)
            {
                return false;
            }
            return this.mDragDropBehavior.DropTargetAdvisor.IsValidDataObject(obj);
        }

        private void LeaveDropModeAction()
        {
        }

        private bool CanLeaveDropMode()
        {
            return true;
        }
        #endregion

        /// <summary>
        /// Number of child tags according to the view model; 0 when no view model is set, for
        /// example after unloading.
        /// </summary>
        public int ChildrenCount
        {
            get
            {
                if (ViewModel != null)
                {
                    return ViewModel.Tag.ChildrenCount;
                }
                return 0;
            }
        }

        public ITagTreeNodeViewModel  ViewModel { get; private set; }

        #region Constructor

        public TagTreeViewItem()
        {
            // The command objects are created once and reused by every drop advisor this item
            // builds on later loads.
            this.mEnterDropModeCommand = new DelegateCommand<DataObject>(EnterDropModeAction, CanEnterDropMode);
            this.mLeaveDropModeCommand = new DelegateCommand(LeaveDropModeAction, CanLeaveDropMode);
            DataContextChanged += OnDataContextChangedEventHandler;
        }

        /// <summary>
        /// With a view model, the view model gets the key first, and the base handling runs only if
        /// it reports the key as unhandled. Without a view model, neither runs.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (ViewModel != null)
            {
                e.Handled = this.ViewModel.OnKeyDown(e);
                if (!e.Handled)
                {
                    base.OnKeyDown(e);
                }
            }
        }

        /// <summary>
        /// Items generated under this item are also TagTreeViewItem, so nested tags get their own
        /// behavior and view model wiring.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TagTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TagTreeViewItem;
        }
        #endregion

        protected override void OnLoaded()
        {
            base.OnLoaded();
            // OnUnloaded clears the view model, and a reload with the same DataContext raises no
            // DataContextChanged, so the view model and its handlers are restored here.
            if (this.ViewModel == null)
            {
                ViewModel = DataContext as ITagTreeNodeViewModel;
                if (ViewModel != null)
                {
                    ViewModel.FocusRequest.Raised += OnFocusRequestRaisedEventHandler;
                    ViewModel.BringIntoViewRequest.Raised += OnBringIntoViewRequestRaisedEventHandler;
                }
            }
            // Attachment is queued on the dispatcher at Loaded priority; the behavior is attached
            // when that queued call runs.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(InitializationAfterLoaded));
        }

        /// <summary>
        /// Undoes OnLoaded. The behavior is detached and dropped, so the next load attaches a new
        /// one. The view model handlers are removed, so a reused view model no longer calls this
        /// item. All bindings on the item are cleared.
        /// </summary>
        protected override void OnUnloaded()
        {
            base.OnUnloaded();

            if (mDragDropBehavior != null)
            {
                mDragDropBehavior.Detach();
                mDragDropBehavior = null;
            }

            if (this.ViewModel != null)
            {
                this.ViewModel.FocusRequest.Raised -= OnFocusRequestRaisedEventHandler;
                this.ViewModel.BringIntoViewRequest.Raised -= OnBringIntoViewRequestRaisedEventHandler;
                ViewModel = null;
            }

            BindingOperations.ClearAllBindings(this);
        }

        #region Private methods

        private void InitializationAfterLoaded()
        {
            AttachDragDropBehavior();
        }

        private void AttachDragDropBehavior()
        {
            // An item with no view model, or one that does not support drag, gets no per-item drag
            // or drop handling at all.
            if (ViewModel == null || !ViewModel.SupportsDrag)
            {
                return;
            }

            var dragSourceAdvisor = new TagTreeViewItemDragSourceAdvisor(this.ViewModel);

            var customDropAdvisor = new DropTargetAdvisor
            {
                EnterDropMode = mEnterDropModeCommand,
                LeaveDropMode = mLeaveDropModeCommand
            };

            // Source is the DataContext object as it is now, so this binding stays on that object
            // even if the DataContext changes later.
            var binding = new Binding("CompleteDropCommand")
            {
                Source = this.DataContext,
                Mode = BindingMode.OneWay
            };
            BindingOperations.SetBinding(customDropAdvisor, DropTargetAdvisor.CompleteDropProperty, binding);

            // Both advisors are assigned before Attach; the feedback views are created afterwards
            // from the behavior itself and stored on the drop advisor.
            var dragDropBehavior = new TagTreeViewItemDragDropBehavior(this);
            dragDropBehavior.DragSourceAdvisor = dragSourceAdvisor;
            dragDropBehavior.DropTargetAdvisor = customDropAdvisor;
            dragDropBehavior.Attach(this);

            customDropAdvisor.DropFeedbackForValidData = TreeViewDropFeedbackHelper.CreateGeneralDropFeedbackView(dragDropBehavior);
            customDropAdvisor.DropFeedbackForInvalidData = TreeViewDropFeedbackHelper.CreateGeneralDropFeedbackForInvalidDataView(dragDropBehavior);

            mDragDropBehavior = dragDropBehavior;
        }

        private void OnFocusRequestRaisedEventHandler(object sender, EventArgs e)
        {
            this.Focus();
        }

        private void OnBringIntoViewRequestRaisedEventHandler(object sender, EventArgs e)
        {
            this.BringIntoView();
        }

        /// <summary>
        /// Moves the focus and bring-into-view subscriptions from the old view model to the new
        /// one. A new DataContext that is not a tag view model sets ViewModel to null.
        /// </summary>
        private void OnDataContextChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                var viewModel = e.OldValue as ITagTreeNodeViewModel;
                if (viewModel != null)
                {
                    viewModel.FocusRequest.Raised -= OnFocusRequestRaisedEventHandler;
                    viewModel.BringIntoViewRequest.Raised -= OnBringIntoViewRequestRaisedEventHandler;
                }
            }

            if (e.NewValue != null)
            {
                ViewModel = e.NewValue as ITagTreeNodeViewModel;
                if (ViewModel != null)
                {
                    ViewModel.FocusRequest.Raised += OnFocusRequestRaisedEventHandler;
                    ViewModel.BringIntoViewRequest.Raised += OnBringIntoViewRequestRaisedEventHandler;
                }
            }
        }
        #endregion
    }
}
