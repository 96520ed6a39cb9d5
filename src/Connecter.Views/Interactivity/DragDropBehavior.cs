using System;
using System.Windows;
using System.Windows.Input;

namespace Connecter.Interactivity
{
    /// <summary>
    /// DragDrop behavior for a TreeView. Doesn't add any adorners or anything.
    /// </summary>
    public class DragDropBehavior : FrameworkElementDragDropBehaviorBase
    {
        /// <summary>
        /// Evaluated on every mouse move, so the answer can change while the behavior stays
        /// attached.
        /// </summary>
        private readonly Func<bool> mCanEnterDrag;

        /// <summary>
        /// Detaches the drag events from the element they are currently attached to, if any.
        /// </summary>
        private Action mDetachDragSource;

        /// <summary>
        /// Detaches the drop events from the element they are currently attached to, if any.
        /// </summary>
        private Action mDetachDropTarget;

        /// <summary>
        /// Gets the Cursor while Dragging
        /// </summary>
        protected override Cursor OverrideCursor
        {
            get { return Cursors.Hand; }
        }


        /// <summary>
        /// Determines whether to take part in Drag&Drop
        /// </summary>
        protected override bool CanEnterDrag
        {
            get { return this.mCanEnterDrag(); }
        }

        #region DragSourceAdvisor

        /// <summary>
        /// DragSource Property, using a DependencyProperty
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty = DependencyProperty.Register(
            "DragSourceAdvisor",
            typeof(IDragSourceAdvisor),
            typeof(DragDropBehavior),
            new PropertyMetadata(OnDragSourceAdvisorChanged));


        /// <summary>
        /// Drag source advisor used by this behavior
        /// </summary>
        public override IDragSourceAdvisor DragSourceAdvisor
        {
            get
            {
                return (IDragSourceAdvisor)this.GetValue(DragSourceAdvisorProperty);
            }

            set
            {
                this.SetValue(DragSourceAdvisorProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the DragSourceAdvisor DependencyProperty
        /// </summary>
        /// <param name="d"><see cref="DependencyObject"/> that fired the event</param>
        /// <param name="args">DependencyPropertyChangedEventArgs that contains the old and new values</param>
        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // bail if the old and new are the same (this can happen if client sets the dependency property
            // explicitly rather than binding it
            if (args.OldValue == args.NewValue) return;

            // Assumes the dependency object is always a DragDropBehavior, as the property is
            // registered on this type.
            var behavior = d as DragDropBehavior;

            // clean up after old drag advisor
            if (args.OldValue != null)
            {
                var oldDragSourceAdvisor = args.OldValue as IDragSourceAdvisor;

                if (oldDragSourceAdvisor.DragSource != null)
                {
                    behavior.DetachDragEvents(oldDragSourceAdvisor.DragSource);
                }

                // The old advisor is unhooked so its later DragSourceChanged events no longer
                // reach this behavior.
                oldDragSourceAdvisor.DragSourceChanged -= behavior.OnDragAdvisorDragSourceChanged;
                behavior.mDetachDragSource = null;
            }

            // set up new drag advisor
            if (args.NewValue != null)
            {
                var newDragSourceAdvisor = args.NewValue as IDragSourceAdvisor;

                // this is implicit rather than relying on a different
                // dependency property.  the problem is that we often bind the drag source of the drag
                // advisor (see the PrototypeList*DragOnly behavior for listboxes) and if the
                // dragsource is null here then we lose.

                // test to make sure set of UseCustomDragSource is ok
                if (!behavior.UseCustomDragSource)
                {
                    if (newDragSourceAdvisor.DragSource != null)
                    {
                        // Without a custom drag source, the behavior assigns the source itself, so
                        // an advisor that comes with one is rejected.
                        throw new ArgumentException("if not using custom drag source, one should not be set");
                    }

                    // If the behavior is not attached yet, Initialize assigns the source later.
                    if (behavior.AssociatedObject != null)
                    {
                        newDragSourceAdvisor.DragSource = behavior.AssociatedObject;
                        var dragSource = newDragSourceAdvisor.DragSource;
                        behavior.AttachDragEvents(dragSource);
                        behavior.mDetachDragSource = () => behavior.DetachDragEvents(dragSource);
                    }
                }
                else
                {
                    // With a custom drag source, events are attached only when one is already set;
                    // a later assignment arrives through DragSourceChanged.
                    if (newDragSourceAdvisor.DragSource != null)
                    {
                        var dragSource = newDragSourceAdvisor.DragSource;
                        behavior.AttachDragEvents(dragSource);
                        behavior.mDetachDragSource = () => behavior.DetachDragEvents(dragSource);
                    }
                }

                // Subscribing last means the assignment to DragSource above does not call back
                // into this handler.
                newDragSourceAdvisor.DragSourceChanged += behavior.OnDragAdvisorDragSourceChanged;
            }
        }

        /// <summary>
        /// Handles the DragSourceChanged event of the drag advisor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDragAdvisorDragSourceChanged(object sender, EventArgs e)
        {
            // called when the drag advisor says it has changed its drag source.  we unhook old
            // and attach to new here
            var dragSourceAdvisor = sender as IDragSourceAdvisor;

            if (dragSourceAdvisor.DragSource != null)
            {
                // no way to check previous value, we just do this
                if (!this.UseCustomDragSource && dragSourceAdvisor.DragSource != this.AssociatedObject)
                {
                    throw new ArgumentException("if not using custom drag source, one should not be set");
                }

                if (this.mDetachDragSource != null)
                {
                    this.mDetachDragSource();
                }

                var dragSource = dragSourceAdvisor.DragSource;
                this.AttachDragEvents(dragSource);
                this.mDetachDragSource = () => this.DetachDragEvents(dragSource);
            }
            else
            {
                // Called here with a null DragSource; the element attached before is detached.
                if (this.mDetachDragSource != null)
                {
                    this.mDetachDragSource();
                    this.mDetachDragSource = null;
                }
            }
        }
        #endregion

        #region UseCustomDragSource
        /// <summary>
        /// UseCustomDragSource property, using a DependencyProperty
        /// </summary>
        public static readonly DependencyProperty UseCustomDragSourceProperty = DependencyProperty.Register(
            "UseCustomDragSource",
            typeof(bool),
            typeof(DragDropBehavior),
            null);

        /// <summary>
        /// Whether we're using a custom drag source or automatically picking up the object to which this 
        /// behavior is attached
        /// </summary>
        public override bool UseCustomDragSource
        {
            get
            {
                return (bool)this.GetValue(UseCustomDragSourceProperty);
            }

            set
            {
                this.SetValue(UseCustomDragSourceProperty, value);
            }
        }
#endregion

        #region DropTargetAdvisor
        /// <summary>
        /// DropTargetAdvisor property, using a DependencyProperty
        /// </summary>
        public static readonly DependencyProperty DropTargetAdvisorProperty = DependencyProperty.Register(
            "DropTargetAdvisor",
            typeof(IDropTargetAdvisor),
            typeof(DragDropBehavior),
            new PropertyMetadata(OnDropTargetAdvisorChanged));

        /// <summary>
        /// the drop target advisor used by this behavior
        /// </summary>
        public override IDropTargetAdvisor DropTargetAdvisor
        {
            get
            {
                return (IDropTargetAdvisor)this.GetValue(DropTargetAdvisorProperty);
            }

            set
            {
                this.SetValue(DropTargetAdvisorProperty, value);
            }
        }

        /// <summary>
        /// Handles changes to the DropTargetAdvisor DependencyProperty
        /// </summary>
        /// <param name="d"><see cref="DependencyObject"/> that fired the event</param>
        /// <param name="args">DependencyPropertyChangedEventArgs that contains the old and new values</param>
        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // bail if the old and new are the same (this can happen if client sets the dependency property
            // explicitly rather than binding it
            if (args.OldValue == args.NewValue) return;

            var behavior = d as DragDropBehavior;

            // clean up after old drop advisor
            if (args.OldValue != null)
            {
                var oldDropTargetAdvisor = args.OldValue as IDropTargetAdvisor;

                if (oldDropTargetAdvisor.DropTarget != null)
                {
                    behavior.DetachDropEvents(oldDropTargetAdvisor.DropTarget);
                }

                oldDropTargetAdvisor.DropTargetChanged -= behavior.OnDropAdvisorDropTargetChanged;
                behavior.mDetachDropTarget = null;
            }

            // set up new drop advisor
            if (args.NewValue != null)
            {
                var newDropTargetAdvisor = args.NewValue as IDropTargetAdvisor;

                // test to make sure set of UseCustomDropTarget is ok
                if (!behavior.UseCustomDropTarget)
                {
                    // Same rule as for the drag source: without a custom target, the behavior sets
                    // the target itself.
                    if (newDropTargetAdvisor.DropTarget != null)
                    {
                        throw new ArgumentException("if not using custom drop target, one should not be set");
                    }

                    if (behavior.AssociatedObject != null)
                    {
                        newDropTargetAdvisor.DropTarget = behavior.AssociatedObject;

                        // Feedback elements take the DataContext of the associated object,
                        // matching Initialize.
                        if (newDropTargetAdvisor.DropFeedbackForInvalidData != null)
                            newDropTargetAdvisor.DropFeedbackForInvalidData.DataContext = behavior.AssociatedObject.DataContext;

                        if (newDropTargetAdvisor.DropFeedbackForValidData != null)
                            newDropTargetAdvisor.DropFeedbackForValidData.DataContext = behavior.AssociatedObject.DataContext;

                        var dropTarget = newDropTargetAdvisor.DropTarget;
                        behavior.AttachDropEvents(dropTarget);
                        behavior.mDetachDropTarget = () => behavior.DetachDropEvents(dropTarget);
                    }
                }
                else
                {
                    if (newDropTargetAdvisor.DropTarget != null)
                    {
                        var dropTarget = newDropTargetAdvisor.DropTarget;
                        behavior.AttachDropEvents(dropTarget);
                        behavior.mDetachDropTarget = () => behavior.DetachDropEvents(dropTarget);
                    }
                }

                // Subscribed after setup so the DropTarget assignment above does not trigger a
                // second attach.
                newDropTargetAdvisor.DropTargetChanged += behavior.OnDropAdvisorDropTargetChanged;
            }
        }

        /// <summary>
        /// Handles the DropTargetChanged event of the drop advisor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDropAdvisorDropTargetChanged(object sender, EventArgs e)
        {
            // called when the drop advisor says it has changed its drop target.  we unhook old
            // and attach to new here
            var dropTargetAdvisor = sender as IDropTargetAdvisor;

            if (dropTargetAdvisor.DropTarget != null)
            {
                // no way to check previous value, we just do this
                if (!this.UseCustomDropTarget && dropTargetAdvisor.DropTarget != this.AssociatedObject)
                {
                    throw new ArgumentException("if not using custom drop target, one should not be set");
                }

                if (this.mDetachDropTarget != null)
                {
                    this.mDetachDropTarget();
                }

                var dropTarget = dropTargetAdvisor.DropTarget;
                this.AttachDropEvents(dropTarget);
                this.mDetachDropTarget = () => this.DetachDropEvents(dropTarget);
            }
            else
            {
                // Called here with a null DropTarget; the element attached before is detached.
                if (this.mDetachDropTarget != null)
                {
                    this.mDetachDropTarget();
                    this.mDetachDropTarget = null;
                }
            }
        }
        #endregion


        #region UseCustomDropTarget
        /// <summary>
        /// UseCustomDropTarget property, using a DependencyProperty
        /// </summary>
        public static readonly DependencyProperty UseCustomDropTargetProperty = DependencyProperty.Register(
            "UseCustomDropTarget",
            typeof(bool),
            typeof(DragDropBehavior),
            null);

        /// <summary>
        /// whether we're using a custom drop target or automatically picking up the object to which this 
        /// behavior is attached
        /// </summary>
        public override bool UseCustomDropTarget
        {
            get
            {
                return (bool)this.GetValue(UseCustomDropTargetProperty);
            }

            set
            {
                this.SetValue(UseCustomDropTargetProperty, value);
            }
        }
        #endregion


        /// <summary>
        /// Creates a new instance of <see cref="DragDropBehavior"/>
        /// </summary>
        public DragDropBehavior()
            : this(() => true, DropEventsPropagationMode.Default)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DragDropBehavior"/>
        /// </summary>
        public DragDropBehavior(DropEventsPropagationMode dropEventsPropagationMode)
            : this(() => true, dropEventsPropagationMode)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="DragDropBehavior"/>
        /// </summary>
        /// <param name="canEnterDrag">Determines whether this behavior should take part in Drag&Drop</param>
        /// <param name="dropEventsPropagationMode">Defines how should the drop events should be propagated</param>
        public DragDropBehavior(Func<bool> canEnterDrag, DropEventsPropagationMode dropEventsPropagationMode)
            : base(dropEventsPropagationMode)
        {
            // The default constructors pass a delegate that always returns true.
            this.mCanEnterDrag = canEnterDrag;
        }
    }
}
