using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Connecter.Controls;
using sybelio.Diagnostics;
using sybelio.Native;

namespace Connecter.Interactivity
{
    /// <summary>
    /// Base implementation for Drag-Drop behavior on TreeViews
    /// </summary>
    public abstract class TreeViewDragDropBehaviorBase : BehaviorBase<FrameworkElement>
    {
        /// <summary>
        /// Delay in Seconds used to trigger the Expansion of the treeViewItem
        /// </summary>
        private const double ExpandTimerDelayInSeconds = 0.7;

        /// <summary>
        /// Set only while a drag with feedback is running; CreateDragFeedbackWindow fills it and
        /// DestroyDragFeedbackWindow clears it, so it is null outside DoDragDrop.
        /// </summary>
        protected Window mDragFeedbackWindow;
        /// <summary>
        /// The element pressed on; set on left-button down when CanStartDrag holds and cleared on
        /// button up and after every drag, so a move without a fresh press never starts a drag.
        /// </summary>
        protected UIElement mDraggedElt;
        /// <summary>
        /// Position of the press relative to mDraggedElt; IsDragGesture measures movement from this
        /// point.
        /// </summary>
        protected Point mDragStartPoint;

        /// <summary>
        /// Guards against re-entering the drag while DoDragDrop is still running its modal loop
        /// inside the mouse-move handler.
        /// </summary>
        protected bool mIsDragging;

        /// <summary>
        /// Non-null only between CreateExpandTreeViewItemTimer and StopExpandTreeViewItemTimer; a
        /// tick fires at most once because the handler stops the timer first.
        /// </summary>
        private DispatcherTimer mExpandTreeViewItemTimer;
        /// <summary>
        /// Only one preview adorner exists at a time; CreatePreviewAdorner returns early while this
        /// is set.
        /// </summary>
        protected FrameworkElementAdorner mDropPreviewAdorner;

        protected abstract Cursor OverrideCursor { get; }

        /// <summary>
        /// Checked first on every mouse move; a false value stops a drag from starting even after a
        /// valid press and gesture.
        /// </summary>
        protected virtual bool CanEnterDrag { get { return true; } }

        /// <summary>
        /// When true, every drop event is marked handled whatever the advisor returns.
        /// </summary>
        protected virtual bool ForceHandleEvents { get { return false; } }

        public virtual IDropTargetAdvisor DropTargetAdvisor { get; set; }

        public virtual bool UseCustomDragSource { get; set; }

        public virtual IDragSourceAdvisor DragSourceAdvisor { get; set; }

        public virtual bool UseCustomDropTarget { get; set; }

        /// <summary>
        /// The advisors are wired to the associated object here only when no custom source or
        /// target is used; an advisor that is null at this point is left alone.
        /// </summary>
        protected override void Initialize()
        {
            // base implementation just hook PreviewMouseLeftButtonDown
            base.Initialize();

            // assign default drag source & drop target
            // assigning the drop target for the drop advisor forces the behavior
            // to update the drop target events as well
            if (!this.UseCustomDragSource && (this.DragSourceAdvisor != null))
            {
                // With no custom drag source, the element the behavior is attached to becomes the
                // drag source.
                this.DragSourceAdvisor.DragSource = this.AssociatedObject;
            }

            if (!this.UseCustomDropTarget && (this.DropTargetAdvisor != null))
            {
                // Setting the drop target also leads the behavior to update its drop target
                // events.
                this.DropTargetAdvisor.DropTarget = this.AssociatedObject;

                // Both feedback elements share the target's DataContext so their bindings resolve
                // against the same data as the target.
                if (this.DropTargetAdvisor.DropFeedbackForInvalidData != null)
                    this.DropTargetAdvisor.DropFeedbackForInvalidData.DataContext = this.AssociatedObject.DataContext;

                if (this.DropTargetAdvisor.DropFeedbackForValidData != null)
                    this.DropTargetAdvisor.DropFeedbackForValidData.DataContext = this.AssociatedObject.DataContext;
            }
        }

        protected override void Uninitialize()
        {
            // base implementation just un-hook PreviewMouseLeftButtonDown
            base.Uninitialize();

            // Clearing both advisors lets property-changed handlers in derived classes detach
            // their events from the old source and target.
            this.DragSourceAdvisor = null;
            this.DropTargetAdvisor = null;
        }

        /// <summary>
        /// Creates the timer used to trigger the expand of the TreeviewItem when dragging over
        /// </summary>
        protected void CreateExpandTreeViewItemTimer()
        {
            // SystemIdle priority lets the tick wait behind input and rendering, so expansion
            // never delays drag feedback.
            mExpandTreeViewItemTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
            mExpandTreeViewItemTimer.Interval = TimeSpan.FromSeconds(ExpandTimerDelayInSeconds);
            // Setting IsEnabled already starts a DispatcherTimer, so the Start call that follows
            // does no harm.
            mExpandTreeViewItemTimer.IsEnabled = true;
            mExpandTreeViewItemTimer.Start();
            // The tick handler is attached after Start, but a tick can only run on this dispatcher
            // after this method returns, so none is missed.
            mExpandTreeViewItemTimer.Tick += this.OnExpandTreeViewItemTimerTickEventHandler;
        }

        /// <summary>
        /// Stops the timer used to trigger the expand of the TreeviewItem when dragging over
        /// </summary>
        protected void StopExpandTreeViewItemTimer()
        {
            // Safe to call more than once; drag leave, drop and the tick handler all call it.
            if (mExpandTreeViewItemTimer == null) return;

            mExpandTreeViewItemTimer.IsEnabled = false;
            mExpandTreeViewItemTimer.Stop();
            // The handler is detached and the field cleared so the timer holds no reference back
            // to the behavior.
            mExpandTreeViewItemTimer.Tick -= this.OnExpandTreeViewItemTimerTickEventHandler;
            mExpandTreeViewItemTimer = null;
        }

        /// <summary>
        /// Event handler for the event that the Timer ticks.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnExpandTreeViewItemTimerTickEventHandler(object sender, EventArgs e)
        {
            // Stop comes before expanding so the expansion fires once per hover; a new hover has
            // to create a new timer.
            this.StopExpandTreeViewItemTimer();
            this.ExpandTreeVIewItem();
        }


        /// <summary>
        /// Executes the expand of the hovered treeviewItem
        /// Can be overidden by implementing classes.
        /// </summary>
        protected virtual void ExpandTreeVIewItem()
        {
        }

        /// <summary>
        /// Attaches the events required for dragging
        /// </summary>
        /// <param name="dragsource"></param>
        protected void AttachDragEvents(FrameworkElement dragsource)
        {
            // attach drag events
            dragsource.PreviewMouseLeftButtonDown += this.OnDragSourcePreviewMouseLeftButtonDownEventHandler;
            dragsource.PreviewMouseLeftButtonUp += this.OnDragSourcePrevieMouseLeftButtonUpEventHandler;
            dragsource.PreviewMouseMove += this.OnDragSourcePreviewMouseMoveEventHandler;
        }

        /// <summary>
        /// Detaches the events required for dragging
        /// </summary>
        /// <param name="dragsource"></param>
        protected void DetachDragEvents(FrameworkElement dragsource)
        {
            // detach drag events
            dragsource.PreviewMouseLeftButtonDown -= this.OnDragSourcePreviewMouseLeftButtonDownEventHandler;
            dragsource.PreviewMouseLeftButtonUp -= this.OnDragSourcePrevieMouseLeftButtonUpEventHandler;
            dragsource.PreviewMouseMove -= this.OnDragSourcePreviewMouseMoveEventHandler;
        }

        /// <summary>
        /// Event handler for the event that the a mouse left button is pressed down
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragSourcePreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // Double clicks and beyond are ignored so that they do not start a drag.
            if (e.ClickCount > 1) return;

            this.OnDragSourcePreviewMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Event handler for the event that the a mouse left button is released
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragSourcePrevieMouseLeftButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button cancels a pending drag; the next move will not start one
            // without a new press.
            this.mDraggedElt = null;
            this.OnDragSourcePreviewMouseLeftButtonUp(sender, e);
        }

        /// <summary>
        /// Event handler for the event that the mouse has moved.
        /// Check if setting for drag&drop are correct
        /// Start Drag&Drop if needed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragSourcePreviewMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            // All conditions must hold: a pressed element, no drag already running, left button
            // still down, movement past the system threshold, and an advisor that allows it.
            if (this.CanEnterDrag &&
                this.mDraggedElt != null &&
                !this.mIsDragging &&
                e.LeftButton == MouseButtonState.Pressed &&
                this.IsDragGesture(e.GetPosition(this.mDraggedElt)) &&
                this.CanStartDrag())
            {
                // Set before DoDragDrop, which pumps messages and can raise mouse moves again
                // while it runs.
                this.mIsDragging = true;

                try
                {
                    // without mouse capture, drag-drop operations with non-left buttons are wonky
                    Mouse.Capture(this.mDraggedElt);

                    // Set for the whole modal drag and cleared in the finally block, so the cursor
                    // is restored even if the drag throws.
                    Mouse.OverrideCursor = this.OverrideCursor;

                    var dragSourceAdvisor = this.DragSourceAdvisor;
                    if (dragSourceAdvisor != null)
                    {
                        // DragDropElement blocks until the drop finishes or is cancelled.
                        this.DragDropElement(this.mDraggedElt, this.DragSourceAdvisor);
                    }
                    else
                    {
                        Log.Error("drag-drop failed for {0}. DragSourceAdvisor is null", this.mDraggedElt);
                    }
                }
                finally
                {
                    // The finally block resets all drag state whatever the outcome, so a failed
                    // drag cannot leave the mouse captured or the flag stuck.
                    this.mIsDragging = false;
                    this.mDraggedElt = null;

                    Mouse.Capture(null);
                    Mouse.OverrideCursor = null;
                }

            }
            this.OnDragSourcePreviewMouseMove(sender, e);
        }

        /// <summary>
        /// Does the Drag&Drop between the dragged Element and the dragsource.
        /// </summary>
        /// <param name="uiElement"></param>
        /// <param name="dragSourceAdvisor"></param>
        private void DragDropElement(UIElement uiElement, IDragSourceAdvisor dragSourceAdvisor)
        {
            // Stays None when no drag data is available or DoDragDrop throws, so FinishDrag is
            // told nothing was moved or copied.
            var dragDropEffects = DragDropEffects.None;

            try
            {
                // The feedback window and its handlers are only used when the advisor supports
                // feedback; the finally block checks the same flag to undo them.
                if (dragSourceAdvisor.IsDragFeedbackSupported)
                {
                    uiElement.GiveFeedback += this.OnDragSourceGiveFeedback;
                    uiElement.QueryContinueDrag += this.OnDraggedSourceQueryContinueDrag;

                    // The window is shown under the cursor before DoDragDrop so it appears at
                    // once.
                    this.CreateDragFeedbackWindow(dragSourceAdvisor.DragFeedback);

                    this.mDragFeedbackWindow.Show();
                }

                var dragData = dragSourceAdvisor.DragData;

                if (dragData == null)
                {
                    Log.Error("drag-drop failed for element {0}. dragData is null", uiElement);
                }
                else
                {
                    try
                    {
                        // Blocks until the drop or cancel and returns the effect the target chose.
                        dragDropEffects = System.Windows.DragDrop.DoDragDrop(uiElement, dragData, dragSourceAdvisor.SupportedEffects);
                    }
                    catch (COMException ex)
                    {
                        // COM errors from the OLE drag loop are logged and swallowed; the effect
                        // stays None.
                        Log.Error(ex, "drag-drop was not successful");
                    }
                }
            }
            finally
            {
                if (dragSourceAdvisor.IsDragFeedbackSupported)
                {
                    uiElement.GiveFeedback -= this.OnDragSourceGiveFeedback;
                    uiElement.QueryContinueDrag -= this.OnDraggedSourceQueryContinueDrag;

                    this.DestroyDragFeedbackWindow();
                }
            }

            // Runs after cleanup on both success and failure, except when an exception other than
            // COMException escapes.
            dragSourceAdvisor.FinishDrag(dragDropEffects);
        }

        /// <summary>
        /// Event handler for the event that the a mouse left button is pressed down
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnDragSourcePreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (this.CanStartDrag())
            {
                this.mDraggedElt = (UIElement)e.Source;
                this.mDragStartPoint = e.GetPosition(this.mDraggedElt);
            }
        }

        protected virtual void OnDragSourcePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        protected virtual void OnDragSourcePreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Event handler for the event that the a mouse has moved while dragging
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragSourceGiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Turning off default cursors keeps the cursor set through Mouse.OverrideCursor in
            // place during the drag.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// Event handler for the event that the a mouse is over the dragged source.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDraggedSourceQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // QueryContinueDrag fires repeatedly during the drag, so the feedback window follows
            // the cursor.
            this.UpdateDragFeedbackWindowLocation();
        }


        /// <summary>
        /// Creates the visual element belonging to the drop source
        /// </summary>
        /// <param name="dragElement"></param>
        private void CreateDragFeedbackWindow(FrameworkElement dragElement)
        {
            // A borderless, transparent, topmost window that is not hit-test visible and does not
            // accept drops, so it never becomes the drop target under the cursor.
            this.mDragFeedbackWindow = new Window
                                      {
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
                                          Content = dragElement,
                                      };

            this.UpdateDragFeedbackWindowLocation();
        }

        /// <summary>
        /// Removes the visual element of the drop source
        /// </summary>
        private void DestroyDragFeedbackWindow()
        {
            if (this.mDragFeedbackWindow == null) return;

            // Clearing Content before Close detaches the advisor's DragFeedback element so it can
            // be given a parent again on the next drag.
            this.mDragFeedbackWindow.Content = null;
            this.mDragFeedbackWindow.Close();
            this.mDragFeedbackWindow = null;
        }

        /// <summary>
        /// Move the dragged visual element to the mouse pointer location
        /// </summary>
        private void UpdateDragFeedbackWindowLocation()
        {
            POINT p;
            double factorX = 1;
            double factorY = 1;

            // If the cursor position cannot be read, the window keeps its last location.
            if (!NativeMethods.GetCursorPos(out p)) return;

            WindowsUtils.GetScaleFactors(out factorX, out factorY);

            // We need to correct the feedback window with the ScaleFactor
            // as the coordinates we get are in pixels (1080 normal)
            // while the Left/Right property consider 1080 as 100%.
            // Since that changes with the DisplayResolution, we need to correct it.
            this.mDragFeedbackWindow.Left = (p.x / factorX) + 5;
            this.mDragFeedbackWindow.Top = (p.y / factorY) + 5;
        }

        /// <summary>
        /// Checks if the mouse position inside the drop target 
        /// is valid to begin dragging
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private bool IsDragGesture(Point point)
        {
            // The point is relative to mDraggedElt, the same element mDragStartPoint was measured
            // against.
            var hGesture = Math.Abs(point.X - this.mDragStartPoint.X) > SystemParameters.MinimumHorizontalDragDistance;
            var vGesture = Math.Abs(point.Y - this.mDragStartPoint.Y) > SystemParameters.MinimumVerticalDragDistance;

            // Crossing the threshold on either axis is enough; for example a 5 unit horizontal
            // move with no vertical move counts if it exceeds MinimumHorizontalDragDistance.
            return (hGesture | vGesture);
        }

        /// <summary>
        /// Check whether the Drag&Drop process can begin
        /// </summary>
        /// <returns></returns>
        protected bool CanStartDrag()
        {
            var advisor = this.DragSourceAdvisor;
            // A missing advisor does not block pressing; the mouse-move handler then logs an error
            // instead of dragging.
            return (advisor == null) || (advisor.CanStartDrag);
        }

        /// <summary>
        /// Attaches the events required for dropping
        /// </summary>
        /// <param name="dropTarget"></param>
        protected void AttachDropEvents(FrameworkElement dropTarget)
        {
            // attach drop events
            dropTarget.DragEnter += this.OnDropTargetDragEnter;
            dropTarget.DragOver += this.OnDropTargetDragOver;
            dropTarget.DragLeave += this.OnDropTargetDragLeave;
            dropTarget.Drop += this.OnDropTargetDrop;

            // shouldn't for better performance, but needs to for backwards-compatibility
            dropTarget.AllowDrop = true;
        }

        /// <summary>
        /// Detaches the events required for dropping
        /// </summary>
        /// <param name="dropTarget"></param>
        protected void DetachDropEvents(FrameworkElement dropTarget)
        {
            // detach drop events
            dropTarget.DragEnter -= this.OnDropTargetDragEnter;
            dropTarget.DragOver -= this.OnDropTargetDragOver;
            dropTarget.DragLeave -= this.OnDropTargetDragLeave;
            dropTarget.Drop -= this.OnDropTargetDrop;

            // Detaching also turns AllowDrop off, which affects the element even if it had
            // AllowDrop set elsewhere.
            dropTarget.AllowDrop = false;
        }

        /// <summary>
        /// Event handler for the event that the dragged Element is dragged onto the target.
        /// Updates the effects and shows location in the TreeView where to drop the item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDropTargetDragEnter(object sender, DragEventArgs e)
        {
            // Effects are set before the adorner is created and before the advisor is called, so
            // the cursor matches validity from the first event.
            this.UpdateEffects(e);

            var mousePos = e.GetPosition((FrameworkElement)sender);
            this.CreatePreviewAdorner((FrameworkElement)sender, e.Data, mousePos);

            // This uses DropTargetAdvisor without a null check, so a drop target must always have
            // an advisor while its events are attached.
            bool wasEventHandled = this.DropTargetAdvisor.EnterDropMode(e.Data);
            this.HandleEventIfNecessary(e, wasEventHandled);
        }

        /// <summary>
        /// Event handler for the event that the dragged Element is dragged over the target.
        /// Updates the effects
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDropTargetDragOver(object sender, DragEventArgs e)
        {
            this.UpdateEffects(e);

            var mousePos = e.GetPosition((UIElement)sender);
            this.PositionAdorner(mousePos);

            // The event counts as handled only when the data is valid for this target, so invalid
            // data can bubble to outer targets.
            bool wasEventHandled = this.DropTargetAdvisor.IsValidDataObject(e.Data);
            this.HandleEventIfNecessary(e, wasEventHandled);
        }

        /// <summary>
        /// Event handler for the event that the dragged Element is dragged off the target.
        /// Removes the Preview adorner
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDropTargetDragLeave(object sender, DragEventArgs e)
        {
            this.UpdateEffects(e);

            this.RemovePreviewAdorner();

            bool wasEventHandled = this.DropTargetAdvisor.LeaveDropMode();
            this.HandleEventIfNecessary(e, wasEventHandled);

            // Stop the timer that is used to expand the treeviewItem
            // The timer is started when entering the TreeView
            this.StopExpandTreeViewItemTimer();
        }

        /// <summary>
        /// Event handler for the event that the dragged Element is dropped on the target.
        /// Removes the Preview Adorner, invokes the the Drop Action on the Drop Target Advisor
        /// and also stops the expand timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDropTargetDrop(object sender, DragEventArgs e)
        {
            this.UpdateEffects(e);

            this.RemovePreviewAdorner();

            // CompleteDrop runs before LeaveDropMode; the handled flag comes only from
            // CompleteDrop.
            var wasEventHandled = this.DropTargetAdvisor.CompleteDrop(e.Data);
            this.DropTargetAdvisor.LeaveDropMode();

            this.HandleEventIfNecessary(e, wasEventHandled);

            // Stop the timer that is used to expand the treeviewItem
            // The timer is started when entering the TreeView
            this.StopExpandTreeViewItemTimer();
        }

        /// <summary>
        /// Updates the DragDropEffects of the Drag&Drop context
        /// </summary>
        /// <param name="e"></param>
        protected virtual void UpdateEffects(DragEventArgs e)
        {
            // Invalid data always gives None, whatever the source allows.
            if (!this.DropTargetAdvisor.IsValidDataObject(e.Data))
            {
                e.Effects = DragDropEffects.None;
            }
            else if ((e.AllowedEffects & DragDropEffects.Move) == 0 && (e.AllowedEffects & DragDropEffects.Copy) == 0)
            {
                e.Effects = DragDropEffects.None;
            }
            else if ((e.AllowedEffects & DragDropEffects.Move) != 0 && (e.AllowedEffects & DragDropEffects.Copy) != 0)
            {
                // if both move and copy are allowed, the platform standard is move unless Ctrl is pressed
                e.Effects = (e.KeyStates & DragDropKeyStates.ControlKey) == 0 ? DragDropEffects.Move : DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Creates the Preview Adorner for the valid data.
        /// </summary>
        /// <param name="adornedElt"></param>
        /// <param name="data"></param>
        /// <param name="mousePos"></param>
        protected void CreatePreviewAdorner(FrameworkElement adornedElt, IDataObject data, Point mousePos)
        {
            // Repeated DragEnter events, such as from child elements, reuse the existing adorner.
            if (this.mDropPreviewAdorner != null) return;

            var advisor = this.DropTargetAdvisor;

            FrameworkElement dropUIElement = advisor.IsValidDataObject(data) ? advisor.DropFeedbackForValidData : advisor.DropFeedbackForInvalidData;

            if (dropUIElement != null)
            {
                // The adorner goes on the main window's adorner layer, not the target's own, so it
                // can draw beyond the target's bounds.
                AdornerLayer layer = EvleVolication.CurrentDCApp.DcMainWindow.GetAdornerLayer();

                this.mDropPreviewAdorner = new FrameworkElementAdorner(dropUIElement, adornedElt);

                // Positioned before it is added to the layer so the first frame appears near the
                // mouse.
                this.PositionAdorner(mousePos);
                layer.Add(this.mDropPreviewAdorner);
            }
        }

        /// <summary>
        /// Positions the Preview adorner according to where the mouse currently is hoverering.
        /// </summary>
        /// <param name="pos"></param>
        protected void PositionAdorner(Point pos)
        {
            if (this.mDropPreviewAdorner != null)
            {
                // Offset 5 right and 20 up from the mouse; at mouse (100, 100) the preview is
                // placed at (105, 80).
                this.mDropPreviewAdorner.PositionX = pos.X + 5;
                this.mDropPreviewAdorner.PositionY = pos.Y - 20;
                this.mDropPreviewAdorner.InvalidateArrange();
            }
        }

        /// <summary>
        /// Destroys the Drop Preview adorner.
        /// </summary>
        protected void RemovePreviewAdorner()
        {
            if (this.mDropPreviewAdorner != null)
            {
                AdornerLayer adornerLayer = EvleVolication.CurrentDCApp.DcMainWindow.GetAdornerLayer();

                adornerLayer.Remove(this.mDropPreviewAdorner);

                // DisconnectChild frees the feedback element so the advisor can show it again on
                // the next enter.
                this.mDropPreviewAdorner.DisconnectChild();
                this.mDropPreviewAdorner = null;
            }
        }

        /// <summary>
        /// Handles only certain event (mainly just the drag&drop related events)
        /// </summary>
        /// <param name="e"></param>
        /// <param name="handleEvent"></param>
        private void HandleEventIfNecessary(DragEventArgs e, bool handleEvent)
        {
            // mark the event a handled for the same reasons as IInputElement.CanExecuteHandler do.
            // see Drag&Drop and Clipboard Overview (http://msdn2.microsoft.com/en-us/library/ms742884.aspx),
            // in the remarks section.
            e.Handled = this.ForceHandleEvents ? true : handleEvent;
        }
    }
}
