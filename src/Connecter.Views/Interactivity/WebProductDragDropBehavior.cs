/*
 * Wires the inherited drag and drop event handlers of a framework-element behavior onto the
 * elements named by a drag-source advisor and a drop-target advisor, and supplies the hand cursor.
 * Assigning an advisor unhooks the old one. The new advisor then either receives the associated
 * element, when the UseCustom flag is false and it arrives without one, or has its own element
 * attached. Afterwards a detach closure is built from whatever element the advisor ended with. The
 * advisor's change events keep the wiring in step, and a null element runs the stored closure. The
 * UseCustom flags are read at advisor assignment, so they must be set before the advisor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Connecter.Interactivity
{
    /// <summary>
    /// Provides source and target drag/drop support on a framework element.
    /// </summary>
    internal class WebProductDragDropBehavior : FrameworkElementDragDropBehaviorBase
    {

        #region Protected Properties

        /// <summary>
        /// Supplies the hand cursor to the base class through this override.
        /// </summary>
        protected override Cursor OverrideCursor
        {
            get { return Cursors.Hand; }
        }

        #endregion Protected Properties

        #region Public Properties

        public override IDragSourceAdvisor DragSourceAdvisor
        {
            get { return (IDragSourceAdvisor)this.GetValue(DragSourceAdvisorProperty); }
            set { this.SetValue(DragSourceAdvisorProperty, value); }
        }

        /// <summary>
        /// DragSource Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.Register(nameof(DragSourceAdvisor),
                                        typeof(IDragSourceAdvisor),
                                        typeof(WebProductDragDropBehavior),
                                        new PropertyMetadata(OnDragSourceAdvisorChanged));

        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {

            // Nothing to rewire when the same advisor, or null again, is assigned.
            if (args.OldValue == args.NewValue)
                return;

            var behavior = d as WebProductDragDropBehavior;

            if (args.OldValue != null)
            {
                var dragSourceAdvisor = (args.OldValue as IDragSourceAdvisor);

                // Unhooks the element the outgoing advisor names now; in non-custom mode that is
                // the associated element assigned when it came in.
                if (dragSourceAdvisor.DragSource != null)
                    behavior.DetachDragEvents(dragSourceAdvisor.DragSource);

                dragSourceAdvisor.DragSourceChanged -= behavior.OnDragAdvisorDragSourceChanged;
                // The closure referred to the outgoing advisor's element, unhooked just above, so
                // it is discarded.
                behavior.detachDragSource = null;
            }

            if (args.NewValue != null)
            {
                IDragSourceAdvisor dragSourceAdvisor = (args.NewValue as IDragSourceAdvisor);

                if (!behavior.UseCustomDragSource)
                {

                    // Non-custom mode means the behavior supplies the element, so an advisor
                    // arriving with its own DragSource throws an ArgumentException.
                    if (dragSourceAdvisor.DragSource != null)
                        throw new ArgumentException("if not using custom drag source, one should not be set");

                    if (behavior.AssociatedObject != null)
                    {
                        // The advisor takes the associated element before handlers are attached,
                        // so both refer to the same element; with no associated element yet
                        // nothing is wired here.
                        dragSourceAdvisor.DragSource = behavior.AssociatedObject;
                        behavior.AttachDragEvents(dragSourceAdvisor.DragSource);
                    }
                }
                else
                {
                    if (dragSourceAdvisor.DragSource != null)
                        behavior.AttachDragEvents(dragSourceAdvisor.DragSource);
                }

                // Read after both branches, so the closure covers either case: the associated
                // element just assigned, or the advisor's own element in custom mode. When it is
                // null, for example in non-custom mode with no associated element,
                // detachDragSource is left as it is.
                var attachedDragSource = dragSourceAdvisor.DragSource;
                if (attachedDragSource != null)
                    behavior.detachDragSource = () => behavior.DetachDragEvents(attachedDragSource);

                // Subscribed last, so the assignment of DragSource above does not come back
                // through OnDragAdvisorDragSourceChanged.
                dragSourceAdvisor.DragSourceChanged += behavior.OnDragAdvisorDragSourceChanged;
            }
        }




        /// <summary>
        /// Holds the unhook step for the drag element most recently wired; null when nothing is
        /// recorded.
        /// </summary>
        private Action detachDragSource;

        private void OnDragAdvisorDragSourceChanged(object sender, EventArgs e)
        {
            var dragSourceAdvisor = sender as IDragSourceAdvisor;

            if (dragSourceAdvisor.DragSource != null)
            {
                // Only the associated element is accepted without custom sources; custom mode
                // takes any non-null element.
                if (!this.UseCustomDragSource && dragSourceAdvisor.DragSource != this.AssociatedObject)
                    throw new ArgumentException("if not using custom drag source, one should not be set");

                this.AttachDragEvents(dragSourceAdvisor.DragSource);
                // Captured in a local so the closure keeps the element that was wired now,
                // whatever the advisor points at later.
                var attachedSource = dragSourceAdvisor.DragSource;
                this.detachDragSource = () => this.DetachDragEvents(attachedSource);
            }
            else
            {
                // A null source unhooks the last recorded element, if there is one, and clears the
                // closure.
                this.detachDragSource?.Invoke();
                this.detachDragSource = null;
            }
        }

        /// <summary>
        /// UseCustomDragSource.
        /// </summary>
        public override bool UseCustomDragSource
        {
            // Reads false by default, so the associated element becomes the advisor's source
            // unless this is set before the advisor.
            get { return (bool)this.GetValue(UseCustomDragSourceProperty); }
            set { this.SetValue(UseCustomDragSourceProperty, value); }
        }

        /// <summary>
        /// UseCustomDragSource Dependency Property.
        /// </summary>
        public static readonly DependencyProperty UseCustomDragSourceProperty =
            DependencyProperty.Register(nameof(UseCustomDragSource),
                                        typeof(bool),
                                        typeof(WebProductDragDropBehavior),
                                        new PropertyMetadata());

        /// <summary>
        /// DropTarget.
        /// </summary>
        public override IDropTargetAdvisor DropTargetAdvisor
        {
            get { return (IDropTargetAdvisor)this.GetValue(DropTargetAdvisorProperty); }
            set { this.SetValue(DropTargetAdvisorProperty, value); }
        }

        /// <summary>
        /// DropTarget Dependency Property.
        /// </summary>
        public static readonly DependencyProperty DropTargetAdvisorProperty =
            DependencyProperty.Register(nameof(DropTargetAdvisor),
                                        typeof(IDropTargetAdvisor),
                                        typeof(WebProductDragDropBehavior),
                                        new PropertyMetadata(OnDropTargetAdvisorChanged));

        /// <summary>
        /// Mirrors the drag-source callback for the drop-target advisor, plus passing the
        /// DataContext to the feedback elements.
        /// </summary>
        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {

            if (args.OldValue == args.NewValue)
                return;

            var behavior = d as WebProductDragDropBehavior;

            if (args.OldValue != null)
            {
                var dragSourceAdvisor = (args.OldValue as IDropTargetAdvisor);

                if (dragSourceAdvisor.DropTarget != null)
                    behavior.DetachDropEvents(dragSourceAdvisor.DropTarget);

                dragSourceAdvisor.DropTargetChanged -= behavior.OnDropAdvisorDropTargetChanged;
                behavior.detachDropTarget = null;
            }

            if (args.NewValue != null)
            {
                IDropTargetAdvisor dropTargetAdvisor = (args.NewValue as IDropTargetAdvisor);

                if (!behavior.UseCustomDropTarget)
                {

                    if (dropTargetAdvisor.DropTarget != null)
                        throw new ArgumentException("if not using custom drop target, one should not be set");

                    if (behavior.AssociatedObject != null)
                    {
                        dropTargetAdvisor.DropTarget = behavior.AssociatedObject;

                        // Each existing feedback element receives the associated element's
                        // DataContext, copied once here, so its bindings resolve against the same
                        // data as the drop target.
                        if (dropTargetAdvisor.DropFeedbackForInvalidData != null)
                            dropTargetAdvisor.DropFeedbackForInvalidData.DataContext = behavior.AssociatedObject.DataContext;
                        if (dropTargetAdvisor.DropFeedbackForValidData != null)
                            dropTargetAdvisor.DropFeedbackForValidData.DataContext = behavior.AssociatedObject.DataContext;

                        behavior.AttachDropEvents(dropTargetAdvisor.DropTarget);
                    }
                }
                else
                {
                    if (dropTargetAdvisor.DropTarget != null)
                        behavior.AttachDropEvents(dropTargetAdvisor.DropTarget);
                }

                // As on the drag side, the closure is built from the advisor's final target after
                // either branch and only when that target is non-null.
                var attachedDropTarget = dropTargetAdvisor.DropTarget;
                if (attachedDropTarget != null)
                    behavior.detachDropTarget = () => behavior.DetachDropEvents(attachedDropTarget);

                dropTargetAdvisor.DropTargetChanged += behavior.OnDropAdvisorDropTargetChanged;
            }
        }

        /// <summary>
        /// Holds the unhook step for the drop element most recently wired; null when nothing is
        /// recorded.
        /// </summary>
        private Action detachDropTarget;

        private void OnDropAdvisorDropTargetChanged(object sender, EventArgs e)
        {
            var dropTargetAdvisor = sender as IDropTargetAdvisor;

            if (dropTargetAdvisor.DropTarget != null)
            {
                // Without custom targets only the associated element is accepted.
                if (!this.UseCustomDropTarget && dropTargetAdvisor.DropTarget != this.AssociatedObject)
                    throw new ArgumentException("if not using custom drop target, one should not be set");

                this.AttachDropEvents(dropTargetAdvisor.DropTarget);
                var attachedTarget = dropTargetAdvisor.DropTarget;
                this.detachDropTarget = () => this.DetachDropEvents(attachedTarget);
            }
            else
            {
                // A null target unhooks the last recorded element, if any, and forgets it.
                this.detachDropTarget?.Invoke();
                this.detachDropTarget = null;
            }


        }

        /// <summary>
        /// UseCustomDropTarget.
        /// </summary>
        public override bool UseCustomDropTarget
        {
            // Reads false by default, so the associated element becomes the advisor's target
            // unless this is set first.
            get { return (bool)this.GetValue(UseCustomDropTargetProperty); }
            set { this.SetValue(UseCustomDropTargetProperty, value); }
        }

        /// <summary>
        /// UseCustomDropTarget Dependency Property.
        /// </summary>
        public static readonly DependencyProperty UseCustomDropTargetProperty =
            DependencyProperty.Register(nameof(UseCustomDropTarget),
                                        typeof(bool),
                                        typeof(WebProductDragDropBehavior),
                                        new PropertyMetadata());

        #endregion Public Properties
    }
}
