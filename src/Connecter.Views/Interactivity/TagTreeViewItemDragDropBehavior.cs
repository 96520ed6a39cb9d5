/*
 * Drag-and-drop behavior for a single tag tree item, which is both the place a drag starts and a
 * drop target. The advisor properties wire the drag and drop events: when an advisor is assigned,
 * the old source or target is detached and the new one attached, either the associated item itself
 * or a custom element the advisor supplies. A left press on the item records a start point, and a
 * small mouse movement afterwards hands the element to the base drag logic. During a drag, enter,
 * over, leave and drop events act only when their sender is the owning item. Over a payload the
 * drop advisor accepts, a full-size inside insertion adorner is shown and the feedback texts are
 * updated; leave and drop remove the adorner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Connecter.Controls;
using Connecter.ViewModels;
using Connecter.Views;
using sybelio.Diagnostics;

namespace Connecter.Interactivity
{
    public class TagTreeViewItemDragDropBehavior : TreeViewDragDropBehaviorBase
    {
    #region Private Fields

        #region Fields & Properties
        /// <summary>
        /// The item this behavior belongs to; drop handlers compare event senders against it, and
        /// the feedback text reads its tag.
        /// </summary>
        private readonly TagTreeViewItem mTreeViewItem;

        /// <summary>
        /// Non-null only while the inside-insertion adorner is shown; CreateInsertionAdorner
        /// creates it once per hover and RemoveInsertionAdorner clears it.
        /// </summary>
        private TreeNodeInsertionAdorner mInsertionAdorner;
        /// <summary>
        /// Set by a left press on the item and cleared on release or when a drag leaves or drops;
        /// mouse moves can only start a drag while it is true.
        /// </summary>
        private bool mIsMouseLeftButtonDown;
        /// <summary>
        /// Position of the press relative to the pressed element; mouse moves measure their
        /// distance from this point.
        /// </summary>
        private Point mStartPoint;
        #endregion
        #endregion

        #region Overrides

        #region Fields & Properties
        protected override Cursor OverrideCursor => Cursors.Hand;
        protected override bool ForceHandleEvents => true;
        #endregion
        #endregion

        #region Dependency Property
        #region DropFeedbackOperationText Dependency Property
        /// <summary>
        /// Verb shown before the tag name in the drop feedback; empty by default and set by
        /// UpdateDropFeedbackInfo to one of the two phrases it chooses between.
        /// </summary>
        public static readonly DependencyProperty DropFeedbackOperationTextProperty = DependencyProperty.Register(
            nameof(DropFeedbackOperationText),
            typeof(string),
            typeof(TagTreeViewItemDragDropBehavior),
            new PropertyMetadata(string.Empty));

        public string DropFeedbackOperationText
        {
            get
            {
                return (string) GetValue(DropFeedbackOperationTextProperty);
            }
            set
            {
                SetValue(DropFeedbackOperationTextProperty, value);
            }
        }
        #endregion DropFeedbackOperationText Dependency Property

        #region DropFeedbackIcon Dependency Property
        /// <summary>
        /// Icon for the drop feedback; Initialize fills it from the PlusIconGeometry application
        /// resource and leaves it null if that resource is missing.
        /// </summary>
        public static readonly DependencyProperty DropFeedbackIconProperty = DependencyProperty.Register(
            nameof(DropFeedbackIcon),
            typeof(Geometry),
            typeof(TagTreeViewItemDragDropBehavior),
            new PropertyMetadata(null));

        public Geometry DropFeedbackIcon
        {
            get
            {
                return (Geometry) GetValue(DropFeedbackIconProperty);
            }
            set
            {
                SetValue(DropFeedbackIconProperty, value);
            }
        }
        #endregion DropFeedbackIcon Dependency Property

        #region DropFeedbackText Dependency Property
        /// <summary>
        /// Name of the hovered tag, which UpdateDropFeedbackInfo reads from the item's view model.
        /// </summary>
        public static readonly DependencyProperty DropFeedbackTextProperty = DependencyProperty.Register(
            nameof(DropFeedbackText),
            typeof(string),
            typeof(TagTreeViewItemDragDropBehavior),
            new PropertyMetadata(string.Empty));

        public string DropFeedbackText
        {
            get
            {
                return (string) GetValue(DropFeedbackTextProperty);
            }
            set
            {
                SetValue(DropFeedbackTextProperty, value);
            }
        }
        #endregion DropFeedbackText Dependency Property

        #region DragSourceAdvisor Dependency Property

        /// <summary>
        /// Changing this property runs OnDragSourceAdvisorChanged, which moves the drag event
        /// handlers from the old advisor's source to the new one.
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty = DependencyProperty.Register(
            nameof(DragSourceAdvisor),
            typeof(IDragSourceAdvisor),
            typeof(TagTreeViewItemDragDropBehavior),
            new PropertyMetadata(OnDragSourceAdvisorChanged));

        public override IDragSourceAdvisor DragSourceAdvisor
        {
            get
            {
                return (IDragSourceAdvisor)GetValue(DragSourceAdvisorProperty);
            }
            set
            {
                SetValue(DragSourceAdvisorProperty, value);
            }
        }

        /// <summary>
        /// Detaches from the old advisor first, then attaches to the new one. Without a custom drag
        /// source, the new advisor must arrive with no source. It is then given the associated
        /// item, but only if the behavior already has one; otherwise nothing is wired at this
        /// point. With a custom source, whatever source the advisor already holds is wired. In both
        /// cases the behavior subscribes to DragSourceChanged so that later source changes are
        /// followed. Assigning the same advisor again does nothing.
        /// </summary>
        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue == args.NewValue)
            {
                return;
            }

            var simpleDD = d as TagTreeViewItemDragDropBehavior;
            // detach old drag source
            if (args.OldValue != null)
            {
                var oldAdvisor = args.OldValue as IDragSourceAdvisor;
                if (oldAdvisor.DragSource != null)
                {
                    simpleDD.DetachDragEvents(oldAdvisor.DragSource);
                }
                // Unsubscribing keeps a replaced advisor from calling back into this behavior.
                oldAdvisor.DragSourceChanged -= simpleDD.OnDragAdvisorDragSourceChanged;
            }

            // attach new drag source
            if (args.NewValue != null)
            {
                var newAdvisor = args.NewValue as IDragSourceAdvisor;
                if (!simpleDD.UseCustomDragSource)
                {
                    if (newAdvisor.DragSource != null)
                    {
                        // Rejects a preset source when the behavior is meant to use its own item.
                        throw new ArgumentException("if not using custom drag source, one should not be set");
                    }
                    if (simpleDD.AssociatedObject != null)
                    {
                        newAdvisor.DragSource = simpleDD.AssociatedObject;
                        simpleDD.AttachDragEvents(newAdvisor.DragSource);
                    }
                }
                else if (newAdvisor.DragSource != null)
                {
                    simpleDD.AttachDragEvents(newAdvisor.DragSource);
                }

                newAdvisor.DragSourceChanged += simpleDD.OnDragAdvisorDragSourceChanged;
            }
        }

        /// <summary>
        /// Follows a source change made on the advisor after it was assigned. Without a custom drag
        /// source, any non-null source other than the associated item throws.
        /// </summary>
        private void OnDragAdvisorDragSourceChanged(object sender, EventArgs e)
        {
            var dragAdvisor = sender as IDragSourceAdvisor;
            if (dragAdvisor.DragSource != null)
            {
                if (!UseCustomDragSource && dragAdvisor.DragSource != AssociatedObject)
                {
                    throw new ArgumentException("if not using custom drag source, one should not be set");
                }
                AttachDragEvents(dragAdvisor.DragSource);
            }
            else
            {
                DetachDragEvents(dragAdvisor.DragSource);
            }
        }
        #endregion DragSourceAdvisor Dependency Property

        #region UseCustomDragSourceProperty Dependency Property
        /// <summary>
        /// Has no metadata, so it defaults to false, meaning the associated item is the drag
        /// source. It is read only when an advisor is assigned or changes its source, so setting it
        /// later does not rewire an advisor already in place.
        /// </summary>
        public static readonly DependencyProperty UseCustomDragSourceProperty = DependencyProperty.Register(
            nameof(UseCustomDragSource),
            typeof(bool),
            typeof(TagTreeViewItemDragDropBehavior));

        public override bool UseCustomDragSource
        {
            get
            {
                return (bool)GetValue(UseCustomDragSourceProperty);
            }
            set
            {
                SetValue(UseCustomDragSourceProperty, value);
            }
        }
        #endregion DragSourceAdvisor Dependency Property

        #region DropTargetAdvisor Dependency Property

        /// <summary>
        /// Changing this property runs OnDropTargetAdvisorChanged, the drop-side counterpart of the
        /// drag advisor wiring.
        /// </summary>
        public static readonly DependencyProperty DropTargetAdvisorProperty = DependencyProperty.Register(
            nameof(DropTargetAdvisor),
            typeof(IDropTargetAdvisor),
            typeof(TagTreeViewItemDragDropBehavior),
            new PropertyMetadata(OnDropTargetAdvisorChanged));

        public override IDropTargetAdvisor DropTargetAdvisor
        {
            get
            {
                return (IDropTargetAdvisor)GetValue(DropTargetAdvisorProperty);
            }
            set
            {
                SetValue(DropTargetAdvisorProperty, value);
            }
        }

        /// <summary>
        /// Follows the same sequence as OnDragSourceAdvisorChanged, but for drop targets. When the
        /// default target is used and an associated item exists, the advisor's valid-data and
        /// invalid-data feedback views also get that item's DataContext, so bindings inside them
        /// resolve against the item's data. Feedback views that are null are skipped.
        /// </summary>
        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue == args.NewValue)
            {
                return;
            }

            var simpleDD = d as TagTreeViewItemDragDropBehavior;
            // detach old drop target
            if (args.OldValue != null)
            {
                var oldAdvisor = args.OldValue as IDropTargetAdvisor;
                if (oldAdvisor.DropTarget != null)
                {
                    simpleDD.DetachDropEvents(oldAdvisor.DropTarget);
                }
                oldAdvisor.DropTargetChanged -= simpleDD.OnDropAdvisorDropTargetChanged;
            }

            // attach new drop target
            if (args.NewValue != null)
            {
                var newAdvisor = args.NewValue as IDropTargetAdvisor;
                if (!simpleDD.UseCustomDropTarget)
                {
                    if (newAdvisor.DropTarget != null)
                    {
                        throw new ArgumentException("if not using custom drop target, one should not be set");
                    }
                    if (simpleDD.AssociatedObject != null)
                    {
                        newAdvisor.DropTarget = simpleDD.AssociatedObject;

                        // It means the default drop target on association with a TreeView control
                        // Set DataContext for DropFeedbackForValidData and DropFeedbackForInvalidData
                        if (newAdvisor.DropFeedbackForInvalidData != null)
                        {
                            newAdvisor.DropFeedbackForInvalidData.DataContext = simpleDD.AssociatedObject.DataContext;
                        }
                        if (newAdvisor.DropFeedbackForValidData != null)
                        {
                            newAdvisor.DropFeedbackForValidData.DataContext = simpleDD.AssociatedObject.DataContext;
                        }
                        simpleDD.AttachDropEvents(newAdvisor.DropTarget);
                    }
                }
                else if (newAdvisor.DropTarget != null)
                {
                    simpleDD.AttachDropEvents(newAdvisor.DropTarget);
                }

                newAdvisor.DropTargetChanged += simpleDD.OnDropAdvisorDropTargetChanged;
            }
        }

        /// <summary>
        /// Follows a drop target change made on the advisor later. The same rule applies as for
        /// drag sources: a different target without UseCustomDropTarget throws.
        /// </summary>
        private void OnDropAdvisorDropTargetChanged(object sender, EventArgs e)
        {
            var dropAdvisor = sender as IDropTargetAdvisor;
            if (dropAdvisor.DropTarget != null)
            {
                if (!UseCustomDropTarget && dropAdvisor.DropTarget != AssociatedObject)
                {
                    throw new ArgumentException("if not using custom drop target, one should not be set");
                }
                AttachDropEvents(dropAdvisor.DropTarget);
            }
            else
            {
                DetachDropEvents(dropAdvisor.DropTarget);
            }
        }
        #endregion DropTargetAdvisor Dependency Property
        #region UseCustomDropTargetProperty Dependency Property
        /// <summary>
        /// Defaults to false, meaning the associated item is the drop target.
        /// </summary>
        public static readonly DependencyProperty UseCustomDropTargetProperty = DependencyProperty.Register(
            nameof(UseCustomDropTarget),
            typeof(bool),
            typeof(TagTreeViewItemDragDropBehavior));

        public override bool UseCustomDropTarget
        {
            get
            {
                return (bool)GetValue(UseCustomDropTargetProperty);
            }
            set
            {
                SetValue(UseCustomDropTargetProperty, value);
            }
        }
        #endregion DragSourceAdvisor Dependency Property
        #endregion

        #region Constructor

        /// <summary>
        /// Drop handlers match event senders against this stored item.
        /// </summary>
        public TagTreeViewItemDragDropBehavior(TagTreeViewItem treeViewItem)
        {
            this.mTreeViewItem = treeViewItem;
        }
        #endregion

        #region Overrides

        protected override void Initialize()
        {
            base.Initialize();
            // Runs after the base initialization. TryFindResource returns null instead of throwing
            // when the key is absent.
            DropFeedbackIcon = Application.Current.TryFindResource("PlusIconGeometry") as Geometry;
        }

        /// <summary>
        /// Replaces the base handler without calling it. A press whose source is an ItemsPresenter
        /// is ignored, so it does not arm a drag on this item. Any other press records a position
        /// relative to its source element.
        /// </summary>
        protected override void OnDragSourcePreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.Source is ItemsPresenter)
            {
                return;
            }

            this.mIsMouseLeftButtonDown = true;
            this.mStartPoint = e.GetPosition((IInputElement)e.Source);
        }

        protected override void OnDragSourcePreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.OnDragSourcePreviewMouseLeftButtonUp(sender, e);
            // Clearing the flag after the base call stops later mouse moves from starting a drag
            // without a fresh press.
            this.mIsMouseLeftButtonDown = false;
        }

        /// <summary>
        /// The base handles the move first. Then, if no element is recorded in mDraggedElt yet and
        /// the button is down, the squared distance from the press is checked. Only a squared
        /// distance strictly between 1 and 20 records the element and the point in mDraggedElt and
        /// mDragStartPoint. A move of 3 by 3 pixels gives 18 and is recorded; 1 by 0 gives exactly
        /// 1 and is not; 4 by 3 gives 25 and is not.
        /// </summary>
        protected override void OnDragSourcePreviewMouseMove(object sender, MouseEventArgs e)
        {
            base.OnDragSourcePreviewMouseMove(sender, e);
            if (this.mDraggedElt == null && this.mIsMouseLeftButtonDown)
            {
                var point = e.GetPosition((IInputElement)e.Source);
                var diff = point - this.mStartPoint;
                var distance = diff.LengthSquared;

                if (distance > 1 && distance < 20)
                {
                    this.mDraggedElt = (UIElement)e.Source;
                    this.mDragStartPoint = point;
                }
            }
        }

        /// <summary>
        /// The feedback texts are refreshed before the base enter handling runs.
        /// </summary>
        protected override void OnDropTargetDragEnter(object sender, DragEventArgs e)
        {
            if (this.IsThisTagDropTarget(sender, e))
            {
                this.UpdateDropFeedbackInfo(e);
                base.OnDropTargetDragEnter(sender, e);
            }
        }

        /// <summary>
        /// The adorner and press state are reset whatever the sender was; only the base leave
        /// handling is limited to this item.
        /// </summary>
        protected override void OnDropTargetDragLeave(object sender, DragEventArgs e)
        {
            if (this.IsThisTagDropTarget(sender, e))
            {
                base.OnDropTargetDragLeave(sender, e);
            }

            RemoveInsertionAdorner();
        }

        /// <summary>
        /// Each hover event runs in this order: feedback texts, effects, the adorner (only for data
        /// the drop advisor accepts), then the base handling. Invalid data gets no adorner, but its
        /// feedback texts are still updated.
        /// </summary>
        protected override void OnDropTargetDragOver(object sender, DragEventArgs e)
        {
            if (this.IsThisTagDropTarget(sender, e))
            {
                this.UpdateDropFeedbackInfo(e);
                this.UpdateEffects(e);
                
                if (this.DropTargetAdvisor.IsValidDataObject(e.Data))
                {
                    this.CreateInsertionAdorner(sender, e);
                }

                base.OnDropTargetDragOver(sender, e);
            }
        }

        /// <summary>
        /// Only a drop whose sender is this item reaches the base handler; the adorner and press
        /// state are reset in every case.
        /// </summary>
        protected override void OnDropTargetDrop(object sender, DragEventArgs e)
        {
            if (this.IsThisTagDropTarget(sender, e))
            {
                base.OnDropTargetDrop(sender, e);
            }

            RemoveInsertionAdorner();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Picks the verb from the payload: data that DataObjectService.ContainsRepository
        /// recognises gives "Create tag in", anything else gives "Add to". The text is then the
        /// hovered tag's name, read from the item's DataContext as an ITagTreeNodeViewModel.
        /// </summary>
        private void UpdateDropFeedbackInfo(DragEventArgs e)
        {
            if (DataObjectService.ContainsRepository(e.Data))
            {
                DropFeedbackOperationText = "Create tag in";
            }
            else
            {
                DropFeedbackOperationText = "Add to";
            }

            DropFeedbackText = ((ITagTreeNodeViewModel)mTreeViewItem.DataContext).Tag.Name;
        }

        /// <summary>
        /// Matches the sender against the owning item with Equals; when there is no item, nothing
        /// matches and the base drop handling never runs.
        /// </summary>
        private bool IsThisTagDropTarget(object sender, DragEventArgs e)
        {
            return mTreeViewItem != null && mTreeViewItem.Equals(sender);
        }

        /// <summary>
        /// Creates a full-size insertion adorner for the given node if not already created.
        /// </summary>
        private void CreateInsertionAdorner(object sender, DragEventArgs e)
        {
            try
            {
                // This guard means repeated DragOver events create the adorner only once per
                // hover.
                if (mInsertionAdorner == null)
                {
                    AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(mTreeViewItem);
                    mInsertionAdorner = new TreeNodeInsertionAdorner(
                        InsertionPosition.Inside, mTreeViewItem, adornerLayer);

                    // Only a collapsed item with children starts the expand timer. ChildrenCount
                    // comes from the item's view model and is 0 without one. The
                    // ExpandTreeVIewItem override below sets this item expanded.
                    if (!mTreeViewItem.IsExpanded && mTreeViewItem.ChildrenCount > 0)
                    {
                        // Expand TreeViewItem automatically after the specified time
                        CreateExpandTreeViewItemTimer();
                    }
                }
            }
            catch (Exception exception)
            {
                // An error here is logged instead of propagating out of the drag event.
                Log.Error(exception, "Exception thrown while trying to create insertion adorner on drag&drop over tags");
            }
        }

        /// <summary>
        /// Removes insertion adorner if there's one currently visible.
        /// </summary>
        private void RemoveInsertionAdorner()
        {
            // Reset values when the drag leaves the item.
            mStartPoint = new Point(double.MaxValue, double.MaxValue);
            // With the flag cleared and the start point moved far away, no move can start a drag
            // until a new press records a real point.
            mIsMouseLeftButtonDown = false;

            if (mInsertionAdorner != null)
            {
                mInsertionAdorner.Detach();
                // Nulling the field lets the next accepted DragOver create a fresh adorner.
                mInsertionAdorner = null;
            }
        }

        /// <summary>
        /// Expands only the owning item and none of its children.
        /// </summary>
        protected override void ExpandTreeVIewItem()
        {
            mTreeViewItem.IsExpanded = true;
        }
        #endregion
    }
}
