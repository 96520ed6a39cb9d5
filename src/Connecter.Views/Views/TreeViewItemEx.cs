/*
 * Extends the WPF tree view item in two ways. It routes mouse and key input to data contexts that
 * implement IInputEventProcessor, and it drives visual states from the attached hover and
 * selection properties. Each input override first offers the event to the data context of the
 * element where it started, then to this item's own data context, and uses the base behaviour only
 * when neither reports it handled. While loaded, the item listens for changes to
 * TreeViewItemHoverHelper.IsHovered and TreeViewSelection.IsSelected and moves to the matching
 * named states. Unloading removes those listeners, so a load must come before each unload.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Input;

namespace Connecter.Views
{
    public class TreeViewItemEx : System.Windows.Controls.TreeViewItem
    {
        #region Private immutable state

        /// <summary>
        /// Visual state names passed to VisualStateManager. If the control template does not define
        /// states with these names, GoToState finds nothing and nothing changes visually.
        /// </summary>
        private const string mHoverStatesGroupName = "TreeViewItemExHoverStates";
        private const string mHoverStates_NormalStateName = "TreeViewItemEx_Normal";
        private const string mHoverStates_MouseOverStateName = "TreeViewItemEx_MouseOver";

        private const string mSelectionStatesGroupName = "TreeViewItemExSelectionStates";
        private const string mSelectionStates_NotSelectedStateName = "TreeViewItemEx_NotSelected";
        private const string mSelectionStates_SelectedStateName = "TreeViewItemEx_Selected";

        #endregion

        #region Private mutable state

        /// <summary>
        /// Kept from OnLoaded so that OnUnloaded removes the handlers from the same descriptors.
        /// Both stay null until the first load.
        /// </summary>
        private PropertyDescriptor mIsHoveredPropertyDescriptor;
        private PropertyDescriptor mIsSelectedPropertyDescriptor;

        #endregion

        #region Life time

        public TreeViewItemEx()
        {
            // Loading and unloading can happen more than once, for example when items are recycled
            // or the tree is re-parented, and each time the attach and detach steps run again.
            Loaded += OnLoadedEventHandler;
            Unloaded += OnUnloadedEventHandler;
        }

        #endregion

        #region Template pattern

        protected virtual void OnLoaded()
        {
            // The descriptor is looked up for RepositoriesTreeViewItem, not for this item's own
            // type, and the handler is then attached to this instance.
            mIsHoveredPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(TreeViewItemHoverHelper.IsHoveredProperty, typeof(RepositoriesTreeViewItem));
            // AddValueChanged keeps a reference to this item until RemoveValueChanged is called,
            // which is why OnUnloaded has to remove the handler.
            mIsHoveredPropertyDescriptor.AddValueChanged(this, OnTreeViewItemHoverHelperIsHoveredChangedEventHandler);

            mIsSelectedPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(TreeViewSelection.IsSelectedProperty, typeof(RepositoriesTreeViewItem));
            mIsSelectedPropertyDescriptor.AddValueChanged(this, OnTreeViewSelectionIsSelectedChangedEventHandler);

            // A selection made before loading raised no notification here, so it is applied now.
            // An unselected item gets no NotSelected call at load, and hover is not replayed.
            bool isSelected = TreeViewSelection.GetIsSelected(this);
            if (isSelected)
            {
                OnIsSelectedChanged(isSelected);
            }
        }

        protected virtual void OnUnloaded()
        {
            // Relies on OnLoaded having run first, because the descriptors are only assigned
            // there.
            mIsHoveredPropertyDescriptor.RemoveValueChanged(this, OnTreeViewItemHoverHelperIsHoveredChangedEventHandler);
            mIsSelectedPropertyDescriptor.RemoveValueChanged(this, OnTreeViewSelectionIsSelectedChangedEventHandler);
        }

        /// <summary>
        /// Virtual so that derived items can react to hover. An override that skips the base call
        /// also skips the visual state switch.
        /// </summary>
        protected virtual void OnHoveredChanged(bool isHovered)
        {
            SwitchHoveredState(isHovered, useTransitions: true);
        }

        protected virtual void OnIsSelectedChanged(bool isSelected)
        {
            SwitchSelectedState(isSelected, useTransitions: true);
        }

        /// <summary>
        /// Child containers are TreeViewItemExs too, as TreeViewEx makes them for its top level, so
        /// nested items get the same input dispatch and visual states.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeViewItemEx();
        }

        /// <summary>
        /// Items that are already TreeViewItemEx are used directly as their own containers instead
        /// of being wrapped.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeViewItemEx;
        }

        #endregion

        #region Input pattern

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // The element where the event started is tried first, so an inner element with its own
            // processor data context can claim the click. If that element inherits this item's
            // data context and the processor declines, the same processor is asked again below.
            if (TryDispatchToOriginalSource(e, () => MouseButtonInputEvent.MouseDown(MouseButton.Left, e.GetPosition(this), e.ClickCount)))
            {
                e.Handled = true;
                return;
            }

            // The position is relative to this item in both attempts, not to the element where the
            // event started.
            bool eventHandled = TryDispatchToEventProcessor(() => MouseButtonInputEvent.MouseDown(MouseButton.Left, e.GetPosition(this), e.ClickCount));

            if (eventHandled)
            {
                e.Handled = true;
                return;
            }

            // Only unhandled clicks reach the base class, so a handled click skips the standard
            // TreeViewItem selection and focus.
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (TryDispatchToOriginalSource(e, () => MouseButtonInputEvent.MouseUp(MouseButton.Left, e.GetPosition(this), e.ClickCount)))
            {
                e.Handled = true;
                return;
            }

            bool eventHandled = TryDispatchToEventProcessor(() => MouseButtonInputEvent.MouseUp(MouseButton.Left, e.GetPosition(this), e.ClickCount));

            if (eventHandled)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (TryDispatchToOriginalSource(e, () => MouseButtonInputEvent.MouseDown(MouseButton.Right, e.GetPosition(this), e.ClickCount)))
            {
                e.Handled = true;
                return;
            }

            bool eventHandled = TryDispatchToEventProcessor(() => MouseButtonInputEvent.MouseDown(MouseButton.Right, e.GetPosition(this), e.ClickCount));

            if (eventHandled)
            {
                // Same as setting true, because this branch runs only when eventHandled is true.
                e.Handled = eventHandled;
                return;
            }

            base.OnMouseRightButtonDown(e);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            // Unlike the other events, a right button release skips the element where the event
            // started and goes only to this item's data context.
            bool eventHandled = TryDispatchToEventProcessor(() => MouseButtonInputEvent.MouseUp(MouseButton.Right, e.GetPosition(this), e.ClickCount));

            if (eventHandled)
            {
                e.Handled = eventHandled;
                return;
            }

            base.OnMouseRightButtonUp(e);
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Delta keeps WPF's sign: it is positive when the wheel turns away from the user.
            if (TryDispatchToOriginalSource(e, () => MouseWheelInputEvent.Create(e.Delta)))
            {
                e.Handled = true;
                return;
            }

            bool eventHandled = TryDispatchToEventProcessor(() => MouseWheelInputEvent.Create(e.Delta));

            if (eventHandled)
            {
                e.Handled = true;
                return;
            }

            base.OnMouseWheel(e);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (TryDispatchToOriginalSource(e, () => KeyInputEvent.KeyDown(e)))
            {
                e.Handled = true;
                return;
            }

            bool eventHandled = TryDispatchToEventProcessor(() => KeyInputEvent.KeyDown(e));

            if (eventHandled)
            {
                e.Handled = true;
                return;
            }

            // Keys nobody handled reach the base class, which keeps TreeViewItem's own keyboard
            // handling, such as expanding and collapsing.
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(System.Windows.Input.KeyEventArgs e)
        {
            if (TryDispatchToOriginalSource(e, () => KeyInputEvent.KeyUp(e)))
            {
                e.Handled = true;
                return;
            }

            bool eventHandled = TryDispatchToEventProcessor(() => KeyInputEvent.KeyUp(e));

            if (eventHandled)
            {
                e.Handled = true;
                return;
            }

            base.OnKeyUp(e);
        }

        /// <summary>
        /// Returns false when the data context is not an IInputEventProcessor. The event is only
        /// built through the factory once a processor is found.
        /// </summary>
        private bool TryDispatchToEventProcessor(Func<InputEvent> createEvent)
            => (DataContext is IInputEventProcessor inputEventProcessor) && inputEventProcessor.ProcessInputEvent(createEvent.Invoke());

        private bool TryDispatchToOriginalSource(InputEventArgs e, Func<InputEvent> createEvent)
        {
            var originalSource = e.OriginalSource;
            // Only FrameworkElement sources are considered, so a content element such as a text
            // Run as the source falls through to the item's own data context.
            if (originalSource != null && originalSource is FrameworkElement frameworkElement)
            {
                var inputEventProcessor = frameworkElement.DataContext;
                if (inputEventProcessor is IInputEventProcessor eventProcessorInputManager)
                {
                    return eventProcessorInputManager.ProcessInputEvent(createEvent.Invoke());
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// useTransitions lets the template animate between states; each call in this class passes
        /// true.
        /// </summary>
        private void SwitchHoveredState(bool isHovered, bool useTransitions)
        {
            if (isHovered)
            {
                VisualStateManager.GoToState(this, mHoverStates_MouseOverStateName, useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, mHoverStates_NormalStateName, useTransitions);
            }
        }
        private void SwitchSelectedState(bool isSelected, bool useTransitions)
        {
            if (isSelected)
            {
                VisualStateManager.GoToState(this, mSelectionStates_SelectedStateName, useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, mSelectionStates_NotSelectedStateName, useTransitions);
            }
        }

        /// <summary>
        /// Forwards to the virtual hooks so that subclasses can extend load and unload without
        /// subscribing to the events.
        /// </summary>
        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            OnLoaded();
        }

        private void OnUnloadedEventHandler(object sender, RoutedEventArgs e)
        {
            OnUnloaded();
        }

        private void OnTreeViewItemHoverHelperIsHoveredChangedEventHandler(object sender, EventArgs args)
        {
            // The value is read back from this item rather than from the event arguments, so the
            // handler always uses the current attached value.
            bool isHovered = TreeViewItemHoverHelper.GetIsHovered(this);
            OnHoveredChanged(isHovered);
        }

        private void OnTreeViewSelectionIsSelectedChangedEventHandler(object sender, EventArgs args)
        {
            bool isSelected = TreeViewSelection.GetIsSelected(this);
            OnIsSelectedChanged(isSelected);
        }
    }
}
