/*
 * Makes a WPF element a drag source, a drop target or both, and hands the data and the decisions
 * to source and target advisors. Derived classes call AttachDragEvents and AttachDropEvents to
 * hook preview events. On the source side, a press records a start point. A move past the system
 * drag distance then captures the mouse and runs a blocking DoDragDrop, while a floating window
 * follows the cursor. On the target side, the enter, over, leave and drop handlers set the drop
 * effects, show an adorner preview and ask the advisor. DropEventsPropagationMode decides through
 * IsDropEventHandled whether each event is marked handled.
 */
using System;
using sybelio.Diagnostics;
using sybelio.Native;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Connecter.Controls;

namespace Connecter.Interactivity
{
    public abstract class FrameworkElementDragDropBehaviorBase : BehaviorBase<FrameworkElement>
    {
        /// <summary>
        /// Backs DropEventsPropagationMode. Both constructors set a value, so the metadata default
        /// only matters if the property is cleared later.
        /// </summary>
        public static readonly DependencyProperty DropEventsPropagationModeProperty =
            DependencyProperty.Register("DropEventsPropagationModeProperty", typeof(DropEventsPropagationMode),
            typeof(FrameworkElementDragDropBehaviorBase), new PropertyMetadata(DropEventsPropagationMode.Default));

        public abstract IDropTargetAdvisor DropTargetAdvisor { get; set; }

        /// <summary>
        /// When true, Initialize does not set DragSourceAdvisor.DragSource, so the derived class
        /// must supply the source itself.
        /// </summary>
        public abstract bool UseCustomDragSource { get; set; }

        public abstract IDragSourceAdvisor DragSourceAdvisor { get; set; }

        /// <summary>
        /// When true, Initialize does not set DropTargetAdvisor.DropTarget or the DataContext of
        /// the feedback elements.
        /// </summary>
        public abstract bool UseCustomDropTarget { get; set; }

        /// <summary>
        /// Applied through Mouse.OverrideCursor for the whole drag and reset to null in the finally
        /// block of the mouse-move handler.
        /// </summary>
        protected abstract System.Windows.Input.Cursor OverrideCursor { get; }

        /// <summary>
        /// Non-null only inside DragDropElement, and only when the advisor supports drag feedback.
        /// </summary>
        protected Window mDragFeedbackWindow;
        /// <summary>
        /// The pressed element. It is set by a single-click press and cleared on release and after
        /// every drag attempt. A non-null value is required before a move can start a drag.
        /// </summary>
        protected UIElement mDraggedElt;
        /// <summary>
        /// Press position relative to mDraggedElt. IsDragGesture compares later move positions in
        /// the same coordinate space.
        /// </summary>
        protected Point mDragStartPoint;
        /// <summary>
        /// True only while the mouse-move handler is inside its try block, so a move arriving in
        /// that time cannot start a second drag.
        /// </summary>
        protected bool mIsDragging;
        /// <summary>
        /// At most one preview exists at a time. CreatePreviewAdorner returns early while this is
        /// set, and RemovePreviewAdorner clears it on leave and on drop.
        /// </summary>
        protected FrameworkElementAdorner mDropPreviewAdorner;

        public DropEventsPropagationMode DropEventsPropagationMode
        {
            get { return (DropEventsPropagationMode)GetValue(DropEventsPropagationModeProperty); }
            set { SetValue(DropEventsPropagationModeProperty, value); }
        }

        public FrameworkElementDragDropBehaviorBase()
            : this(DropEventsPropagationMode.Default)
        {
        }

        public FrameworkElementDragDropBehaviorBase(DropEventsPropagationMode dropEventsPropagationMode)
        {
            // The setter writes the dependency property, so the constructor argument becomes its
            // local value.
            DropEventsPropagationMode = dropEventsPropagationMode;
        }

        /// <summary>
        /// Checked on every mouse move before the gesture test, so a derived class can block drags
        /// without detaching events.
        /// </summary>
        protected virtual bool CanEnterDrag
        {
            get { return true; }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Ties the advisors to AssociatedObject unless a custom source or target was
            // requested.
            if (!UseCustomDragSource && DragSourceAdvisor != null)
            {
                DragSourceAdvisor.DragSource = AssociatedObject;
            }

            if (!UseCustomDropTarget && DropTargetAdvisor != null)
            {
                DropTargetAdvisor.DropTarget = AssociatedObject;

                if (DropTargetAdvisor.DropFeedbackForInvalidData != null)
                {
                    // The feedback elements get the element's DataContext so their bindings
                    // resolve against the same data. This is assigned once, at initialization.
                    DropTargetAdvisor.DropFeedbackForInvalidData.DataContext = AssociatedObject.DataContext;
                }

                if (DropTargetAdvisor.DropFeedbackForValidData != null)
                {
                    DropTargetAdvisor.DropFeedbackForValidData.DataContext = AssociatedObject.DataContext;
                }
            }
        }

        protected override void Uninitialize()
        {
            base.Uninitialize();

            // Releases both advisors when the behavior detaches.
            DragSourceAdvisor = null;
            DropTargetAdvisor = null;
        }

        /// <summary>
        /// Attach drag events from the dragsource.
        /// </summary>
        /// <param name="dragsource">the dragsource.</param>
        /// <seealso cref="DetachDragEvents"/>
        protected void AttachDragEvents(FrameworkElement dragsource)
        {
            // Preview (tunneling) events reach the behavior before child controls can handle the
            // bubbling mouse events.
            dragsource.PreviewMouseLeftButtonDown += OnDragSourcePreviewMouseLeftButtonDown;
            dragsource.PreviewMouseLeftButtonUp += OnDragsourcePreviewMouseLeftButtonUp;
            dragsource.PreviewMouseMove += OnDragSourcePreviewMouseMove;
        }

        /// <summary>
        /// Deattach drag events from the specified dragsource.
        /// </summary>
        /// <param name="dragsource">the dragsource.</param>
        protected void DetachDragEvents(FrameworkElement dragsource)
        {
            dragsource.PreviewMouseLeftButtonDown -= OnDragSourcePreviewMouseLeftButtonDown;
            dragsource.PreviewMouseLeftButtonUp -= OnDragsourcePreviewMouseLeftButtonUp;
            dragsource.PreviewMouseMove -= OnDragSourcePreviewMouseMove;
        }

        private void OnDragSourcePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // On a double click, the first press arms the drag and its release clears it. This
            // early return keeps the second press from arming a drag again.
            if (e.ClickCount > 1)
            {
                return;
            }

            // e.Source can be a child of the drag source, and this cast requires it to be a
            // UIElement. Its position becomes the origin for the gesture test.
            mDraggedElt = (UIElement)e.Source;
            mDragStartPoint = e.GetPosition(mDraggedElt);
        }

        private void OnDragsourcePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing before moving far enough cancels the pending drag.
            mDraggedElt = null;
        }

        private void OnDragSourcePreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!CanEnterDrag)
            {
                return;
            }

            // A drag starts only when a press was recorded, no drag is running and the left button
            // is still down.
            if (mDraggedElt != null && !mIsDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(mDraggedElt);
                // For example, if the horizontal minimum is 4 and the press was at X 10, a move to
                // X 15 starts the drag. A move to X 14 does not, because the test uses a strict
                // greater-than.
                if (IsDragGesture(position))
                {
                    mIsDragging = true;
                    try
                    {
                        // Capture keeps mouse input on the dragged element while the drag runs.
                        Mouse.Capture(mDraggedElt);
                        Mouse.OverrideCursor = OverrideCursor;

                        IDragSourceAdvisor dragSourceAdvisor = DragSourceAdvisor;
                        if (dragSourceAdvisor != null)
                        {
                            // DragDropElement blocks until the drop ends or is cancelled, so the
                            // finally block runs only after the whole drag.
                            DragDropElement(mDraggedElt, dragSourceAdvisor);
                        }
                        else
                        {
                            Log.Error("drag-drop failed for {0}. DragSourceAdvisor is null", mDraggedElt);
                        }
                    }
                    finally
                    {
                        // Resets the shared state, the capture and the cursor even if the drag
                        // throws, so the next press starts fresh.
                        mIsDragging = false;
                        mDraggedElt = null;
                        Mouse.Capture(null);
                        Mouse.OverrideCursor = null;
                    }
                }
            }
        }

        private void DragDropElement(UIElement uiElement, IDragSourceAdvisor dragSourceAdvisor)
        {
            // Stays None if DoDragDrop throws, so FinishDrag then reports that nothing was
            // dropped.
            DragDropEffects finalDropEffect = DragDropEffects.None;
            try
            {
                // The feedback handlers and the window exist only when the advisor supports
                // feedback. The same test guards their removal in the finally block.
                if (dragSourceAdvisor.IsDragFeedbackSupported)
                {
                    uiElement.GiveFeedback += OnDragSourceGiveFeedback;
                    uiElement.QueryContinueDrag += OnDraggedSourceQueryContinueDrag;
                    CreateDragFeedbackWindow(dragSourceAdvisor.DragFeedback);
                    mDragFeedbackWindow.Show();
                }

                DataObject data = dragSourceAdvisor.DragData;
                if (data == null)
                {
                    Log.Error("drag-drop failed for element {0}. dragData is null", uiElement);
                    // The finally block still closes the feedback window, but FinishDrag after it
                    // is skipped on this path.
                    return;
                }

                try
                {
                    // Returns the effect the target set on the drop, or None when the drag is
                    // cancelled.
                    finalDropEffect = System.Windows.DragDrop.DoDragDrop(uiElement, data, dragSourceAdvisor.SupportedEffects);
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    // A COM failure is logged instead of thrown, and FinishDrag is still called
                    // with None.
                    Log.Error(e, "drag-drop was not successful");
                }
            }
            finally
            {
                if (dragSourceAdvisor.IsDragFeedbackSupported)
                {
                    uiElement.GiveFeedback -= OnDragSourceGiveFeedback;
                    uiElement.QueryContinueDrag -= OnDraggedSourceQueryContinueDrag;
                    // DestroyDragFeedbackWindow returns early if no window exists.
                    DestroyDragFeedbackWindow();
                }
            }

            // The advisor gets the final effect. For example, Move lets it treat the item as moved
            // rather than copied.
            dragSourceAdvisor.FinishDrag(finalDropEffect);
        }

        private void OnDragSourceGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Turning off the default cursors keeps the override cursor instead of the system drag
            // cursors.
            e.UseDefaultCursors = false;
            // Handled in every mode except AlwaysPropagate.
            e.Handled = IsDropEventHandled(true);
        }

        /// <summary>
        /// QueryContinueDrag is raised repeatedly during the drag, and this handler uses it as a
        /// tick to move the window.
        /// </summary>
        private void OnDraggedSourceQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // necessary to ensure the drag feedback stays in the right place
            UpdateDragFeedbackWindowLocation();
        }

        private void CreateDragFeedbackWindow(FrameworkElement dragElement)
        {
            // A borderless, transparent window that cannot be hit-tested or dropped on, so it does
            // not take part in the drag it follows. Topmost and owned by the main window, it is
            // sized to the feedback content.
            mDragFeedbackWindow = new Window
            {
                Owner = Application.Current.MainWindow,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                AllowDrop = false,
                Background = null,
                IsHitTestVisible = false,
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost = true,
                ShowInTaskbar = false,
                Cursor = Cursors.Hand,
                ForceCursor = true,
                Content = dragElement
            };

            // The window is positioned before Show, so it appears at the cursor straight away.
            UpdateDragFeedbackWindowLocation();
        }

        private void DestroyDragFeedbackWindow()
        {
            if (mDragFeedbackWindow == null)
            {
                return;
            }

            // Clearing Content detaches the feedback element, so it can be given another parent in
            // a later drag.
            mDragFeedbackWindow.Content = null;
            mDragFeedbackWindow.Close();
            mDragFeedbackWindow = null;
        }

        private void UpdateDragFeedbackWindowLocation()
        {
            double scaleX = 1.0, scaleY = 1.0;

            POINT cursorPos;
            // GetCursorPos gives screen pixels. If it fails, the window keeps its last position.
            if (!NativeMethods.GetCursorPos(out cursorPos))
            {
                return;
            }

            // The default scale of 1.0 applies only until this call fills both factors.
            WindowsUtils.GetScaleFactors(out scaleX, out scaleY);

            // Converts pixels to device-independent units. For example, cursor X 300 at scale 1.5
            // gives 200, and the 5 offset moves it to 205, just right of the cursor hotspot.
            mDragFeedbackWindow.Left = (cursorPos.x / scaleX) + 5;
            mDragFeedbackWindow.Top = (cursorPos.y / scaleY) + 5;
        }

        private bool IsDragGesture(Point point)
        {
            // Either axis passing its system minimum counts as a drag.
            bool hGesture = Math.Abs(point.X - mDragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance;
            bool vGesture = Math.Abs(point.Y - mDragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance;

            return (hGesture | vGesture);
        }

        /// <summary>
        /// Attaches drop events from the target dropTarget.
        /// </summary>
        /// <param name="dropTarget">the dropTarget.</param>
        /// <remarks>
        /// Includes the PreviewDragEnter, PreviewDragOver, PreviewDragLeave and PreviewDrop events.
        /// </remarks>
        /// <seealso cref="DetachDropEvents"/>
        protected void AttachDropEvents(FrameworkElement dropTarget)
        {
            dropTarget.PreviewDragEnter += OnDropTargetPreviewDragEnter;
            dropTarget.PreviewDragOver += OnDropTargetPreviewDragOver;
            dropTarget.PreviewDragLeave += OnDropTargetPreviewDragLeave;
            dropTarget.PreviewDrop += OnDropTargetPreviewDrop;
            // WPF raises drag events on an element only when AllowDrop is true, and detaching sets
            // it back to false.
            dropTarget.AllowDrop = true;
        }

        /// <summary>
        /// Deattaches drop events from the dropTarget.
        /// </summary>
        /// <param name="dropTarget">the dropTarget.</param>
        protected void DetachDropEvents(FrameworkElement dropTarget)
        {
            dropTarget.PreviewDragEnter -= OnDropTargetPreviewDragEnter;
            dropTarget.PreviewDragOver -= OnDropTargetPreviewDragOver;
            dropTarget.PreviewDragLeave -= OnDropTargetPreviewDragLeave;
            dropTarget.PreviewDrop -= OnDropTargetPreviewDrop;
            dropTarget.AllowDrop = false;
        }

        /// <summary>
        /// Called when a drag enters the element that has been associated with this helper.  
        /// Calls the <see cref="IDropTargetAdvisor.EnterDropMode"/> method to tell the advisor to enter drop mode.
        /// </summary>
        /// <param name="sender">the object which generated the event.</param>
        /// <param name="e">event data.</param>
        /// <remarks>
        /// A drop preview adorner is created. If the advisor indicates that the drop target is now in drop mode,
        /// the drop feedback info is updated.
        /// </remarks>
        protected virtual void OnDropTargetPreviewDragEnter(object sender, DragEventArgs e)
        {
            // Effects are computed first, so e.Effects reflects the advisor before the rest of the
            // handler runs.
            UpdateDropEffects(e);
            Point mousePosRelativeToElement = e.GetPosition((FrameworkElement)sender);
            // The preview adorner is created at the entry point under the mouse.
            CreatePreviewAdorner((FrameworkElement)sender, mousePosRelativeToElement, e);
            IDropTargetAdvisor advisor = DropTargetAdvisor;
            // The advisor decides from the data whether the target enters drop mode. Feedback is
            // refreshed only in that case.
            bool isInDropMode = advisor.EnterDropMode(e.Data);
            if (isInDropMode)
            {
                UpdateDropFeedbackInfo();
            }
            e.Handled = IsDropEventHandled(isInDropMode);
        }

        /// <summary>
        /// Called when a drag is over the element that has been associated with this helper.  
        /// </summary>
        /// <param name="sender">the object which generated the event.</param>
        /// <param name="e">event data.</param>
        /// <remarks>
        /// In the default propagation mode, the event is flagged as handled only if
        /// the <see cref="IDropTargetAdvisor.IsValidDataObject"/> method returns true.
        /// </remarks>
        protected virtual void OnDropTargetPreviewDragOver(object sender, DragEventArgs e)
        {
            UpdateDropEffects(e);
            Point mousePosRelativeToElement = e.GetPosition((UIElement)sender);
            // Keeps the preview adorner following the mouse on every move over the target.
            PositionAdorner((FrameworkElement)sender, mousePosRelativeToElement, e);
            UpdateDropFeedbackInfo();

            // In Default mode, handled equals whether the data is valid, so invalid data keeps
            // propagating to outer targets.
            if (DropEventsPropagationMode == DropEventsPropagationMode.Default)
            {
                e.Handled = DropTargetAdvisor.IsValidDataObject(e.Data);
            }
            else if (DropEventsPropagationMode == DropEventsPropagationMode.NeverPropagate)
            {
                e.Handled = true;
            }
            else if (DropEventsPropagationMode == DropEventsPropagationMode.AlwaysPropagate)
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Called when a drag leaves the element that has been associated with this helper.
        /// </summary>
        /// <param name="sender">the object which generated the event (ignored).</param>
        /// <param name="e">event data.</param>
        /// <remarks>
        /// The <see cref="IDropTargetAdvisor.LeaveDropMode"/> method of the <see cref="DropTargetAdvisor"/>
        /// is called. Also, if a drag-adorner has been created for feedback purposes, it is destroyed.
        /// </remarks>
        protected virtual void OnDropTargetPreviewDragLeave(object sender, DragEventArgs e)
        {
            UpdateDropEffects(e);
            RemovePreviewAdorner();

            // What LeaveDropMode returns decides, through the propagation mode, whether the leave
            // is marked handled.
            bool leaveDropMode = DropTargetAdvisor.LeaveDropMode();
            e.Handled = IsDropEventHandled(leaveDropMode);
        }

        /// <summary>
        /// Called when the user drags over the target and compeletes the drop.
        /// </summary>
        /// <param name="sender">the object which generated the event (ignored).</param>
        /// <param name="e">event data.</param>
        /// <remarks>
        /// If a drag-adorner has been created for feedback purposes, it is destroyed.
        /// </remarks>
        protected virtual void OnDropTargetPreviewDrop(object sender, DragEventArgs e)
        {
            UpdateDropEffects(e);
            RemovePreviewAdorner();

            // CompleteDrop performs the drop. LeaveDropMode then takes the advisor out of drop
            // mode, as happens on leave.
            bool completeDrop = DropTargetAdvisor.CompleteDrop(e.Data);
            DropTargetAdvisor.LeaveDropMode();
            e.Handled = IsDropEventHandled(completeDrop);
        }

        /// <summary>
        /// Invalid data gives None. Valid data with neither Move nor Copy allowed also gives None.
        /// When both are allowed, Ctrl selects Copy and otherwise Move. If only one is allowed,
        /// e.Effects is left unchanged.
        /// </summary>
        protected virtual void UpdateDropEffects(DragEventArgs e)
        {
            DragDropEffects allowedEffects = e.AllowedEffects;
            if (!DropTargetAdvisor.IsValidDataObject(e.Data))
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                if ((allowedEffects & DragDropEffects.Move) == 0 && (allowedEffects & DragDropEffects.Copy) == 0)
                {
                    e.Effects = DragDropEffects.None;
                }
                else if ((allowedEffects & DragDropEffects.Move) != 0 && (allowedEffects & DragDropEffects.Copy) != 0)
                {
                    // For example, allowed Move|Copy with Ctrl held gives Copy, and without Ctrl
                    // it gives Move.
                    e.Effects = e.KeyStates.HasFlag(DragDropKeyStates.ControlKey)
                        ? DragDropEffects.Copy
                        : DragDropEffects.Move;
                }
            }
        }

        /// <summary>
        /// Updates feedback info for the drop target. 
        /// </summary>
        protected virtual void UpdateDropFeedbackInfo() { }

        protected void CreatePreviewAdorner(FrameworkElement adornedElement, Point mousePosRelativeToElement,
            DragEventArgs e)
        {
            // A preview already exists, so repeated enter events do not stack adorners.
            if (mDropPreviewAdorner != null)
            {
                return;
            }

            IDropTargetAdvisor advisor = DropTargetAdvisor;
            FrameworkElement dragFeedback = null;
            // The advisor's feedback element is preferred. The virtual factory is the fallback,
            // chosen by whether the data is valid.
            if (advisor.IsValidDataObject(e.Data))
            {
                dragFeedback = advisor.DropFeedbackForValidData;
                if (dragFeedback == null)
                {
                    dragFeedback = CreateCustomDragFeedbackForValidData(adornedElement, e);
                }
            }
            else
            {
                dragFeedback = advisor.DropFeedbackForInvalidData;
                if (dragFeedback == null)
                {
                    dragFeedback = CreateCustomDragFeedbackForInvalidData(adornedElement, e);
                }
            }

            if (dragFeedback != null)
            {
                // The layer comes from the advisor's DropTarget, but the adorner decorates
                // adornedElement. No adorner is created if no layer is found.
                AdornerLayer adorners = AdornerLayer.GetAdornerLayer(advisor.DropTarget);
                if (adorners != null)
                {
                    mDropPreviewAdorner = new FrameworkElementAdorner(dragFeedback, adornedElement);
                    // Positioned before it is added to the layer.
                    PositionAdorner(adornedElement, mousePosRelativeToElement, e);
                    adorners.Add(mDropPreviewAdorner);
                }
            }
        }

        protected virtual FrameworkElement CreateCustomDragFeedbackForValidData(
            FrameworkElement adornedElement, DragEventArgs e)
        {
            // Returning null means valid data gets no preview unless the advisor supplies one.
            return null;
        }

        protected virtual FrameworkElement CreateCustomDragFeedbackForInvalidData(
            FrameworkElement adornedElement, DragEventArgs e)
        {
            // Returning null means invalid data gets no preview unless the advisor supplies one.
            return null;
        }

        protected virtual void PositionAdorner(FrameworkElement adornedElement, Point mousePosRelativeToElement,
            DragEventArgs e)
        {
            if (mDropPreviewAdorner != null)
            {
                mDropPreviewAdorner.PositionX = mousePosRelativeToElement.X + 5;
                // Places the preview above and to the right of the mouse. For example, a mouse at
                // (40, 60) with ActualHeight 20 gives (45, 35). Before the first layout
                // ActualHeight is 0, so the preview sits just 5 above the mouse.
                mDropPreviewAdorner.PositionY = mousePosRelativeToElement.Y - mDropPreviewAdorner.ActualHeight - 5;
                mDropPreviewAdorner.InvalidateArrange();
            }
        }

        protected void RemovePreviewAdorner()
        {
            if (mDropPreviewAdorner != null)
            {
                // Uses the same layer lookup as CreatePreviewAdorner, from the advisor's
                // DropTarget.
                AdornerLayer adorners = AdornerLayer.GetAdornerLayer(DropTargetAdvisor.DropTarget);
                adorners.Remove(mDropPreviewAdorner);
                mDropPreviewAdorner.DisconnectChild();
                mDropPreviewAdorner = null;
            }
        }

        /// <summary>
        /// AlwaysPropagate always returns false and NeverPropagate always returns true. Default
        /// passes isHandled through, so IsDropEventHandled(true) is false only in AlwaysPropagate.
        /// </summary>
        protected bool IsDropEventHandled(bool isHandled)
        {
            if (DropEventsPropagationMode == DropEventsPropagationMode.AlwaysPropagate)
            {
                return false;
            }

            if (DropEventsPropagationMode == DropEventsPropagationMode.NeverPropagate)
            {
                return true;
            }

            return isHandled;
        }
    }
}
