/*
 * Lets a TreeView take part in drag and drop by wiring the inherited drag and drop event handlers
 * onto the elements named by a drag-source advisor and a drop-target advisor. When either advisor
 * property changes, the old advisor's element is unhooked and its change event dropped. If the
 * matching UseCustom flag is false, the new advisor receives the associated element and must
 * arrive without one of its own; otherwise it keeps its own element, which gets the handlers. The
 * behavior then listens for the advisor's element changing and moves the handlers along, keeping
 * one detach closure per side for the element currently wired. The UseCustom flags are read when
 * an advisor is assigned, so they must be set before it.
 */
using System;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using Microsoft.Win32;

namespace Connecter.Interactivity
{
    public class TreeViewDragDropBehavior : TreeViewDragDropBehaviorBase
    {
        #region Constructors

        #endregion Constructors

        #region Protected Properties

        /// <summary>
        /// Supplies the hand cursor to the base class through this override.
        /// </summary>
        protected override Cursor OverrideCursor
        {
            get { return Cursors.Hand; }
        }

        protected override bool CanEnterDrag
        {
            get
            {
                // whether to handle entire visual tree or just the TreeView
                return false;
            }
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
                                        typeof(TreeViewDragDropBehavior),
                                        new PropertyMetadata(OnDragSourceAdvisorChanged));

        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {

            // The same advisor instance, or null replaced by null, leaves nothing to rewire.
            if (args.OldValue == args.NewValue)
                return;

            var behavior = d as TreeViewDragDropBehavior;

            if (args.OldValue != null)
            {
                var dragSourceAdvisor = (args.OldValue as IDragSourceAdvisor);

                // Unhooks whatever element the outgoing advisor points at now; in non-custom mode
                // that is the associated element this behavior assigned to it earlier.
                if (dragSourceAdvisor.DragSource != null)
                    behavior.DetachDragEvents(dragSourceAdvisor.DragSource);

                dragSourceAdvisor.DragSourceChanged -= behavior.OnDragAdvisorDragSourceChanged;
                // The stored closure belonged to the outgoing advisor's element, which was just
                // unhooked above, so it is dropped rather than kept for a later invoke.
                behavior.detachWiredDragSource = null;
            }

            if (args.NewValue != null)
            {
                IDragSourceAdvisor dragSourceAdvisor = (args.NewValue as IDragSourceAdvisor);

                if (!behavior.UseCustomDragSource)
                {

                    // In non-custom mode the behavior supplies the advisor's source itself, so an
                    // advisor that already names an element, for example one with DragSource bound
                    // to another control, is rejected.
                    if (dragSourceAdvisor.DragSource != null)
                        throw new ArgumentException("if not using custom drag source, one should not be set");

                    if (behavior.AssociatedObject != null)
                    {
                        // The advisor takes the associated element before the handlers are
                        // attached, so both refer to the same element; if no element is associated
                        // yet, only the subscription below is made.
                        dragSourceAdvisor.DragSource = behavior.AssociatedObject;
                        behavior.AttachDragEvents(dragSourceAdvisor.DragSource);
                        // Captured in a local so the closure keeps unhooking this exact element
                        // even after the advisor's DragSource moves elsewhere.
                        var wiredSource = dragSourceAdvisor.DragSource;
                        behavior.detachWiredDragSource = () => behavior.DetachDragEvents(wiredSource);
                    }
                }
                else
                {
                    if (dragSourceAdvisor.DragSource != null)
                    {
                        behavior.AttachDragEvents(dragSourceAdvisor.DragSource);
                        var wiredSource = dragSourceAdvisor.DragSource;
                        behavior.detachWiredDragSource = () => behavior.DetachDragEvents(wiredSource);
                    }
                }

                // Subscribed last, so the behavior's own assignment of DragSource above does not
                // re-enter OnDragAdvisorDragSourceChanged and attach the handlers a second time.
                dragSourceAdvisor.DragSourceChanged += behavior.OnDragAdvisorDragSourceChanged;
            }
        }

        private void OnDragAdvisorDragSourceChanged(object sender, EventArgs e)
        {
            var dragSourceAdvisor = sender as IDragSourceAdvisor;

            if (dragSourceAdvisor.DragSource != null)
            {
                // Without custom sources the only accepted element is the associated one and any
                // other throws; in custom mode any non-null element is wired.
                if (!this.UseCustomDragSource && dragSourceAdvisor.DragSource != this.AssociatedObject)
                    throw new ArgumentException("if not using custom drag source, one should not be set");

                // Unhooks the previously wired element before wiring the new one: moving the
                // source from element A to element B runs the closure that detaches A, attaches B,
                // then replaces the closure with one that detaches B.
                this.detachWiredDragSource?.Invoke();
                var wiredSource = dragSourceAdvisor.DragSource;
                this.AttachDragEvents(wiredSource);
                this.detachWiredDragSource = () => this.DetachDragEvents(wiredSource);
            }
            else
            {
                // A null source leaves no element wired, so the last one is unhooked and the
                // closure forgotten.
                this.detachWiredDragSource?.Invoke();
                this.detachWiredDragSource = null;
            }
        }

        /// <summary>
        /// UseCustomDragSource.
        /// </summary>
        public override bool UseCustomDragSource
        {
            // Defaults to false through metadata without a value, so the behavior assigns its
            // associated element to the advisor unless this is set first.
            get { return (bool)this.GetValue(UseCustomDragSourceProperty); }
            set { this.SetValue(UseCustomDragSourceProperty, value); }
        }

        /// <summary>
        /// UseCustomDragSource Dependency Property.
        /// </summary>
        public static readonly DependencyProperty UseCustomDragSourceProperty =
            DependencyProperty.Register(nameof(UseCustomDragSource),
                                        typeof(bool),
                                        typeof(TreeViewDragDropBehavior),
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
                                        typeof(TreeViewDragDropBehavior),
                                        new PropertyMetadata(OnDropTargetAdvisorChanged));

        /// <summary>
        /// Follows the same steps as the drag-source callback for the drop-target advisor, and
        /// additionally passes the associated element's DataContext to the advisor's feedback
        /// elements.
        /// </summary>
        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {

            if (args.OldValue == args.NewValue)
                return;

            var behavior = d as TreeViewDragDropBehavior;

            if (args.OldValue != null)
            {
                var dragSourceAdvisor = (args.OldValue as IDropTargetAdvisor);

                if (dragSourceAdvisor.DropTarget != null)
                    behavior.DetachDropEvents(dragSourceAdvisor.DropTarget);

                dragSourceAdvisor.DropTargetChanged -= behavior.OnDropAdvisorDropTargetChanged;
                behavior.detachWiredDropTarget = null;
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

                        // The feedback elements get the associated element's DataContext so their
                        // bindings resolve against the same data; the value is copied once here,
                        // so a later DataContext change is not passed on by this code.
                        if (dropTargetAdvisor.DropFeedbackForInvalidData != null)
                            dropTargetAdvisor.DropFeedbackForInvalidData.DataContext = behavior.AssociatedObject.DataContext;
                        if (dropTargetAdvisor.DropFeedbackForValidData != null)
                            dropTargetAdvisor.DropFeedbackForValidData.DataContext = behavior.AssociatedObject.DataContext;

                        behavior.AttachDropEvents(dropTargetAdvisor.DropTarget);
                        var wiredTarget = dropTargetAdvisor.DropTarget;
                        behavior.detachWiredDropTarget = () => behavior.DetachDropEvents(wiredTarget);
                    }
                }
                else
                {
                    if (dropTargetAdvisor.DropTarget != null)
                    {
                        behavior.AttachDropEvents(dropTargetAdvisor.DropTarget);
                        var wiredTarget = dropTargetAdvisor.DropTarget;
                        behavior.detachWiredDropTarget = () => behavior.DetachDropEvents(wiredTarget);
                    }
                }

                dropTargetAdvisor.DropTargetChanged += behavior.OnDropAdvisorDropTargetChanged;
            }
        }

        private void OnDropAdvisorDropTargetChanged(object sender, EventArgs e)
        {
            var dropTargetAdvisor = sender as IDropTargetAdvisor;

            if (dropTargetAdvisor.DropTarget != null)
            {
                // Same rule as on the drag side: without custom targets only the associated
                // element is accepted.
                if (!this.UseCustomDropTarget && dropTargetAdvisor.DropTarget != this.AssociatedObject)
                    throw new ArgumentException("if not using custom drop target, one should not be set");

                this.detachWiredDropTarget?.Invoke();
                var wiredTarget = dropTargetAdvisor.DropTarget;
                this.AttachDropEvents(wiredTarget);
                this.detachWiredDropTarget = () => this.DetachDropEvents(wiredTarget);
            }
            else
            {
                this.detachWiredDropTarget?.Invoke();
                this.detachWiredDropTarget = null;
            }

        }

        /// <summary>
        /// UseCustomDropTarget.
        /// </summary>
        public override bool UseCustomDropTarget
        {
            get { return (bool)this.GetValue(UseCustomDropTargetProperty); }
            set { this.SetValue(UseCustomDropTargetProperty, value); }
        }

        /// <summary>
        /// UseCustomDropTarget Dependency Property.
        /// </summary>
        public static readonly DependencyProperty UseCustomDropTargetProperty =
            DependencyProperty.Register(nameof(UseCustomDropTarget),
                                        typeof(bool),
                                        typeof(TreeViewDragDropBehavior),
                                        new PropertyMetadata());

        #endregion Public Properties

        #region Methods

        // Undoes the wiring of the element last attached for each advisor.
        private Action detachWiredDragSource;
        /// <summary>
        /// Each closure is null while nothing is wired on its side, replaced on every rewire and
        /// cleared when its advisor is removed or its element becomes null.
        /// </summary>
        private Action detachWiredDropTarget;

        #endregion Methods
    }
}
