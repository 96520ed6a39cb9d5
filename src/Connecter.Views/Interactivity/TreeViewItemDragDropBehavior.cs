/*
 * Wires the inherited drag and drop event handlers onto the elements named by a drag-source
 * advisor and a drop-target advisor. When the inherited UseCustom flags are false, the associated
 * element becomes the advisor's element; otherwise the advisor's own element is used. All
 * attaching goes through AttachAdvisorDragSource and AttachAdvisorDropTarget. These hook the
 * handlers and store a closure that later unhooks that same element when the advisor's element
 * becomes null. HandleEvents is a bindable switch handed to the base class through
 * ForceHandleEvents.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;

namespace Connecter.Interactivity
{
    public class TreeViewItemDragDropBehavior : TreeViewDragDropBehaviorBase
    {
        #region Constructors

        #endregion Constructors

        #region Dependency Properties

        /// <summary>
        /// HandleEvents.
        /// </summary>
        public bool HandleEvents
        {
            get { return (bool)this.GetValue(HandleEventsProperty); }
            set { this.SetValue(HandleEventsProperty, value); }
        }

        /// <summary>
        /// Registered with false as its default, so ForceHandleEvents reports false unless this is
        /// set.
        /// </summary>
        public static readonly DependencyProperty HandleEventsProperty =
            DependencyProperty.Register(nameof(HandleEvents),
                                        typeof(bool),
                                        typeof(TreeViewItemDragDropBehavior),
                                        new PropertyMetadata(false));
        #endregion Dependency Properties

        #region Protected Properties

        protected override Cursor OverrideCursor
        {
            get { return Cursors.Hand; }
        }

        /// <summary>
        /// Lets XAML control the base class's ForceHandleEvents through the bindable HandleEvents
        /// property.
        /// </summary>
        protected override bool ForceHandleEvents
        {
            get { return this.HandleEvents; }
        }

        #endregion Protected Properties

        #region Public Properties

        /// <summary>
        /// The IDragSourceAdvisor object associated with drag operations in the 
        /// attached TreeView.
        /// </summary>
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
                                        typeof(TreeViewItemDragDropBehavior),
                                        new PropertyMetadata(OnDragSourceAdvisorChanged));

        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {

            if (args.OldValue == args.NewValue)
                return;

            var behavior = d as TreeViewItemDragDropBehavior;

            if (args.OldValue != null)
            {
                var dragSourceAdvisor = (args.OldValue as IDragSourceAdvisor);

                // Unhooks the outgoing advisor's current element; its change event is removed next
                // so it no longer drives this behavior.
                if (dragSourceAdvisor.DragSource != null)
                    behavior.DetachDragEvents(dragSourceAdvisor.DragSource);

                dragSourceAdvisor.DragSourceChanged -= behavior.OnDragAdvisorDragSourceChanged;
            }

            if (args.NewValue != null)
            {
                IDragSourceAdvisor dragSourceAdvisor = (args.NewValue as IDragSourceAdvisor);

                if (!behavior.UseCustomDragSource)
                {

                    // Without custom sources the behavior supplies the element itself, so an
                    // advisor that already names one is rejected with an ArgumentException.
                    if (dragSourceAdvisor.DragSource != null)
                        throw new ArgumentException("if not using custom drag source, one should not be set");

                    if (behavior.AssociatedObject != null)
                    {
                        dragSourceAdvisor.DragSource = behavior.AssociatedObject;
                        // The helper attaches handlers and records the detach closure for this
                        // element; with no associated element yet, only the subscription below is
                        // made.
                        behavior.AttachAdvisorDragSource(dragSourceAdvisor);
                    }
                }
                else
                {
                    if (dragSourceAdvisor.DragSource != null)
                        behavior.AttachAdvisorDragSource(dragSourceAdvisor);
                }

                // Subscribed after the assignment above, so setting DragSource here does not
                // re-enter OnDragAdvisorDragSourceChanged.
                dragSourceAdvisor.DragSourceChanged += behavior.OnDragAdvisorDragSourceChanged;
            }
        }

        private void OnDragAdvisorDragSourceChanged(object sender, EventArgs e)
        {
            var dragSourceAdvisor = sender as IDragSourceAdvisor;

            if (dragSourceAdvisor.DragSource != null)
            {
                // Without custom sources only the associated element is accepted; in custom mode
                // any non-null element is wired.
                if (!this.UseCustomDragSource && dragSourceAdvisor.DragSource != this.AssociatedObject)
                    throw new ArgumentException("if not using custom drag source, one should not be set");

                // The helper replaces detachDragSource with a closure for the new element.
                this.AttachAdvisorDragSource(dragSourceAdvisor);
            }
            else
            {
                // A null source ends the wiring: the stored closure unhooks the last element
                // attached through the helper, if any, and is then cleared.
                this.detachDragSource?.Invoke();
                this.detachDragSource = null;
            }
        }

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
                                        typeof(TreeViewItemDragDropBehavior),
                                        new PropertyMetadata(OnDropTargetAdvisorChanged));

        /// <summary>
        /// Mirrors the drag-source callback for the drop-target advisor, with an extra DataContext
        /// copy into the feedback elements.
        /// </summary>
        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {

            if (args.OldValue == args.NewValue)
                return;

            var behavior = d as TreeViewItemDragDropBehavior;

            if (args.OldValue != null)
            {
                var dragSourceAdvisor = (args.OldValue as IDropTargetAdvisor);

                if (dragSourceAdvisor.DropTarget != null)
                    behavior.DetachDropEvents(dragSourceAdvisor.DropTarget);

                dragSourceAdvisor.DropTargetChanged -= behavior.OnDropAdvisorDropTargetChanged;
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

                        // Copies the associated element's DataContext into each existing feedback
                        // element once, so their bindings resolve against the same data as the
                        // attached element.
                        if (dropTargetAdvisor.DropFeedbackForInvalidData != null)
                            dropTargetAdvisor.DropFeedbackForInvalidData.DataContext = behavior.AssociatedObject.DataContext;
                        if (dropTargetAdvisor.DropFeedbackForValidData != null)
                            dropTargetAdvisor.DropFeedbackForValidData.DataContext = behavior.AssociatedObject.DataContext;

                        behavior.AttachAdvisorDropTarget(dropTargetAdvisor);
                    }
                }
                else
                {
                    if (dropTargetAdvisor.DropTarget != null)
                        behavior.AttachAdvisorDropTarget(dropTargetAdvisor);
                }

                dropTargetAdvisor.DropTargetChanged += behavior.OnDropAdvisorDropTargetChanged;
            }
        }

        private void OnDropAdvisorDropTargetChanged(object sender, EventArgs e)
        {
            var dropTargetAdvisor = sender as IDropTargetAdvisor;

            if (dropTargetAdvisor.DropTarget != null)
            {
                if (!this.UseCustomDropTarget && dropTargetAdvisor.DropTarget != this.AssociatedObject)
                    throw new ArgumentException("if not using custom drop target, one should not be set");

                this.AttachAdvisorDropTarget(dropTargetAdvisor);
            }
            else
            {
                this.detachDropTarget?.Invoke();
                this.detachDropTarget = null;
            }

        }

        #endregion Public Properties

        #region Methods

        /// <summary>
        /// Null until a helper first attaches an element; each holds the unhook step for the
        /// element most recently attached on its side.
        /// </summary>
        private Action detachDragSource;
        private Action detachDropTarget;

        /// <summary>
        /// Reads the advisor's element into a local so the closure keeps pointing at it even after
        /// the advisor's DragSource changes.
        /// </summary>
        private void AttachAdvisorDragSource(IDragSourceAdvisor advisor)
        {
            var dragSource = advisor.DragSource;
            this.AttachDragEvents(dragSource);
            this.detachDragSource = () => this.DetachDragEvents(dragSource);
        }

        private void AttachAdvisorDropTarget(IDropTargetAdvisor advisor)
        {
            var dropTarget = advisor.DropTarget;
            this.AttachDropEvents(dropTarget);
            // Same pattern for drop targets: attach, then remember how to detach this exact
            // element.
            this.detachDropTarget = () => this.DetachDropEvents(dropTarget);
        }

        #endregion Methods
    }
}
