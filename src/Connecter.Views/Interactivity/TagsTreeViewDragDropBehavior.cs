/*
 * A drag-and-drop behavior for a tags tree view. It attaches drag and drop handlers to whatever
 * elements the drag source and drop target advisors name, and moves those handlers whenever an
 * advisor or its element changes. On each drag-over it works out where tag or repository data
 * would land (before, inside or after a tree item), draws an insertion adorner there, starts an
 * expander on an item being dropped into, sets the feedback text and icon, moves the preview
 * adorner and auto-scrolls. Leaving or dropping removes both adorners and the expander; a drop
 * then calls CompleteDrop and LeaveDropMode on the advisor.
 */
namespace Connecter.Interactivity
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using Connecter;
    using Connecter.Controls;
    using Connecter.ViewModels;

    public class TagsTreeViewDragDropBehavior : FrameworkElementDragDropBehaviorBase
    {
        /// <summary>
        /// Created on the first drag-over that resolves a target item and reused after that. Only
        /// its InsertPosition is updated afterwards. It is detached and cleared on drag-leave and
        /// on drop.
        /// </summary>
        private TreeNodeInsertionAdorner mInsertionAdorner;
        /// <summary>
        /// At most one expander exists at a time, and only for an item targeted with AsChild. It is
        /// stopped and cleared on drag-leave, on drop, or when a different item is targeted as a
        /// parent.
        /// </summary>
        private TreeViewItemExpander mTreeViewItemExpander;

        #region Dependency Properties

        /// <summary>
        /// Advisor that facilitates the drag operation.
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.Register("DragSourceAdvisor", typeof(IDragSourceAdvisor), typeof(TagsTreeViewDragDropBehavior),
                                         new PropertyMetadata(OnDragSourceAdvisorChanged));

        /// <summary>
        /// Describing whether or not the behavior should use a drag source other than the element it is attached to.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [override drag source]; otherwise, <c>false</c>.
        /// </value>
        public static readonly DependencyProperty UseCustomDragSourceProperty =
                    DependencyProperty.Register("UseCustomDragSource", typeof(bool), typeof(TagsTreeViewDragDropBehavior));

        /// <summary>
        /// Assigning this runs OnDropTargetAdvisorChanged, which moves the drop handlers and
        /// prepares the feedback views.
        /// </summary>
        public static readonly DependencyProperty DropTargetAdvisorProperty = 
                    DependencyProperty.Register("DropTargetAdvisor", typeof(IDropTargetAdvisor), typeof(TagsTreeViewDragDropBehavior), 
                                                new PropertyMetadata(OnDropTargetAdvisorChanged));

        /// <summary>
        /// Read only when a drop target advisor is assigned or changes its target. Set it before
        /// the advisor, because changing it later does not re-run any attach logic.
        /// </summary>
        public static readonly DependencyProperty UseCustomDropTargetProperty =
                    DependencyProperty.Register("UseCustomDropTarget", typeof(bool), typeof(TagsTreeViewDragDropBehavior));



        /// <summary>
        /// Whether or not to consider the associated object as the bottom item of the items
        /// i.e. allowing the insertion of drop source items below this last item.
        /// </summary>
        public bool IsItemInserter
        {
            get { return (bool)GetValue(IsItemInserterProperty); }
            set { SetValue(IsItemInserterProperty, value); }
        }

        /// <summary>
        /// Using a DependencyProperty as the backing store for IsItemInserter.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty IsItemInserterProperty =
            DependencyProperty.Register("IsItemInserter", typeof(bool), typeof(TagsTreeViewDragDropBehavior), new PropertyMetadata(false));

 
        /// <summary>
        /// ItemsControl to consider for item insertion and auto scrolling.
        /// </summary>
        public ItemsControl TargetItemsControl
        {
            get { return (ItemsControl)GetValue(TargetItemsControlProperty); }
            set { SetValue(TargetItemsControlProperty, value); }
        }

        /// <summary>
        /// Using a DependencyProperty as the backing store for TargetItemsControl.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty TargetItemsControlProperty =
            DependencyProperty.Register("TargetItemsControl", typeof(ItemsControl), typeof(TagsTreeViewDragDropBehavior), new PropertyMetadata(null));
        

        /// <summary>
        /// Written on each drag-over when data can be dropped and the tree has items. Otherwise it
        /// keeps its previous value, which starts as Before.
        /// </summary>
        public InsertionPosition InsertPosition
        {
            get { return (InsertionPosition)GetValue(InsertPositionProperty); }
            set { SetValue(InsertPositionProperty, value); }
        }

        /// <summary>
        /// Using a DependencyProperty as the backing store for InsertPosition.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty InsertPositionProperty =
            DependencyProperty.Register("InsertPosition", typeof(InsertionPosition), typeof(TagsTreeViewDragDropBehavior), new PropertyMetadata(InsertionPosition.Before));


        /// <summary>
        /// Holds the DataContext of the tree item most recently resolved during drag-over.
        /// </summary>
        public object DropTargetItemDataContext
        {
            get { return GetValue(DropTargetItemDataContextProperty); }
            set { SetValue(DropTargetItemDataContextProperty, value); }
        }

        /// <summary>
        /// Using a DependencyProperty as the backing store for DropTargetItemDataContext.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty DropTargetItemDataContextProperty =
            DependencyProperty.Register("DropTargetItemDataContext", typeof(object), typeof(TagsTreeViewDragDropBehavior), new PropertyMetadata(null));


        /// <summary>
        /// Filled from application resources by key. It becomes null if the resource is missing,
        /// because TryFindResource returns null and the cast uses "as".
        /// </summary>
        public Geometry DropFeedbackIcon
        {
            get { return (Geometry)GetValue(DropFeedbackIconProperty); }
            set { SetValue(DropFeedbackIconProperty, value); }
        }


        /// <summary>
        /// Using a DependencyProperty as the backing store for DropFeedbackIcon.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty DropFeedbackIconProperty =
            DependencyProperty.Register("DropFeedbackIcon", typeof(Geometry), typeof(TagsTreeViewDragDropBehavior), new PropertyMetadata(null));


        /// <summary>
        /// Verb part of the feedback, such as "Move to" or "Create tag in", paired with
        /// DropFeedbackText.
        /// </summary>
        public string DropFeedbackOperationText
        {
            get { return (string)GetValue(DropFeedbackOperationTextProperty); }
            set { SetValue(DropFeedbackOperationTextProperty, value); }
        }

        /// <summary>
        /// Using a DependencyProperty as the backing store for DropFeedbackOperationText.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty DropFeedbackOperationTextProperty =
            DependencyProperty.Register("DropFeedbackOperationText", typeof(string), typeof(TagsTreeViewDragDropBehavior), new PropertyMetadata(string.Empty));



        /// <summary>
        /// Target part of the feedback: a tag name, the parent tag's name, "root tag" or "Root
        /// Tags".
        /// </summary>
        public string DropFeedbackText
        {
            get { return (string)GetValue(DropFeedbackTextProperty); }
            set { SetValue(DropFeedbackTextProperty, value); }
        }

        /// <summary>
        /// Using a DependencyProperty as the backing store for DropFeedbackText.  This enables animation, styling, binding, etc...
        /// </summary>
        public static readonly DependencyProperty DropFeedbackTextProperty =
            DependencyProperty.Register("DropFeedbackText", typeof(string), typeof(TagsTreeViewDragDropBehavior), new PropertyMetadata(string.Empty));

        #endregion

        #region Drag Source settings

        protected override System.Windows.Input.Cursor OverrideCursor
        {
            get
            {
                // Use default cursor
                return null;
            }
        }

        public override IDragSourceAdvisor DragSourceAdvisor
        {
            get { return (IDragSourceAdvisor)GetValue(DragSourceAdvisorProperty); }
            set { SetValue(DragSourceAdvisorProperty, value); }
        }

        /// <summary>
        /// Moves drag handlers from the old advisor's source to the new one. Without a custom drag
        /// source, the new advisor must arrive with a null DragSource, or an ArgumentException is
        /// thrown. The associated element is then set as its source, but only if the behavior is
        /// already attached. With a custom source, the advisor's existing source, if any, is used.
        /// </summary>
        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            // Reassigning the same advisor does nothing, so handlers are never attached twice by
            // this path.
            if (args.OldValue == args.NewValue)
                return;

            // if old value is not null detach from change and drag event
            TagsTreeViewDragDropBehavior beh = d as TagsTreeViewDragDropBehavior;
            if (args.OldValue != null)
            {
                var oldAdvisor = args.OldValue as IDragSourceAdvisor;
                if (oldAdvisor.DragSource != null)
                    beh.DetachDragEvents(oldAdvisor.DragSource);

                // Unsubscribing stops the old advisor's later source changes from reaching this
                // behavior.
                oldAdvisor.DragSourceChanged -= beh.OnDragAdvisorDragSourceChanged;
            }
            
            // attach to change and drag event
            if (args.NewValue != null)
            {
                var newAdvisor = args.NewValue as IDragSourceAdvisor;
                if (!beh.UseCustomDragSource)
                {
                    if (newAdvisor.DragSource != null)
                        throw new ArgumentException("if not using custom drag source, one should not be set");

                    if (beh.AssociatedObject != null)
                    {
                        // The change handler is subscribed only after this assignment, so setting
                        // DragSource here does not reach OnDragAdvisorDragSourceChanged.
                        newAdvisor.DragSource = beh.AssociatedObject;
                        beh.AttachDragEvents(newAdvisor.DragSource);
                    }
                }
                else if (newAdvisor.DragSource != null)
                    beh.AttachDragEvents(newAdvisor.DragSource);

                newAdvisor.DragSourceChanged += beh.OnDragAdvisorDragSourceChanged;
            }
        }

        /// <summary>
        /// Runs when an advisor swaps its drag source. In non-custom mode the only accepted new
        /// source is the associated element; any other element throws.
        /// </summary>
        void OnDragAdvisorDragSourceChanged(object sender, EventArgs e)
        {
            var advisor = sender as IDragSourceAdvisor;
            if (advisor.DragSource != null)
            {
                if (!UseCustomDragSource && advisor.DragSource != AssociatedObject)
                    throw new ArgumentException("if not using custom drag source, one should not be set");

                AttachDragEvents(advisor.DragSource);
            }
            else
                DetachDragEvents(advisor.DragSource);
        }

        public override bool UseCustomDragSource
        {
            get { return (bool)GetValue(UseCustomDragSourceProperty); }
            set { SetValue(UseCustomDragSourceProperty, value); }
        }

        #endregion

        #region Drop Target settings

        public override IDropTargetAdvisor DropTargetAdvisor
        {
            get { return (IDropTargetAdvisor)GetValue(DropTargetAdvisorProperty); }
            set { SetValue(DropTargetAdvisorProperty, value); }
        }

        /// <summary>
        /// Mirrors OnDragSourceAdvisorChanged for drop targets, with one difference: the feedback
        /// views are prepared before the drop handlers are attached. In non-custom mode the advisor
        /// must come with a null DropTarget, and the associated element is assigned as the target.
        /// </summary>
        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue == args.NewValue)
                return;

            // if old value is not null, detach from change event
            TagsTreeViewDragDropBehavior beh = d as TagsTreeViewDragDropBehavior;
            if (args.OldValue != null)
            {
                var oldAdvisor = args.OldValue as IDropTargetAdvisor;
                if (oldAdvisor.DropTarget != null)
                    beh.DetachDropEvents(oldAdvisor.DropTarget);

                oldAdvisor.DropTargetChanged -= beh.OnDropAdvisorDropTargetChangedEventHandler;
            }

            // attach to change and drop events
            if (args.NewValue != null)
            {
                var newAdvisor = args.NewValue as IDropTargetAdvisor;
                if (!beh.UseCustomDropTarget)
                {
                    if (newAdvisor.DropTarget != null)
                        throw new ArgumentException("if not using custom drop target, one should not be set");

                    if (beh.AssociatedObject != null)
                    {
                        newAdvisor.DropTarget = beh.AssociatedObject;
                        // Feedback is initialized before the handlers are attached, so it is ready
                        // before the first drag event.
                        beh.InitializeDropFeedback(newAdvisor);
                        beh.AttachDropEvents(newAdvisor.DropTarget);
                    }
                }
                else if (newAdvisor.DropTarget != null)
                {
                    beh.InitializeDropFeedback(newAdvisor);
                    beh.AttachDropEvents(newAdvisor.DropTarget);
                }

                // Subscribed after any DropTarget assignment above, so that assignment does not
                // re-enter the change handler.
                newAdvisor.DropTargetChanged += beh.OnDropAdvisorDropTargetChangedEventHandler;
            }
        }

        /// <summary>
        /// Gives every feedback view the drop target's DataContext. This needs DropTarget to be
        /// non-null. When no valid-data view exists and the advisor is the concrete
        /// DropTargetAdvisor, a general view is created from this behavior. Other
        /// IDropTargetAdvisor implementations without such a view get none.
        /// </summary>
        private void InitializeDropFeedback(IDropTargetAdvisor newAdvisor)
        {
            if (newAdvisor.DropFeedbackForInvalidData != null)
                newAdvisor.DropFeedbackForInvalidData.DataContext = newAdvisor.DropTarget.DataContext;

            if (newAdvisor.DropFeedbackForValidData != null)
                newAdvisor.DropFeedbackForValidData.DataContext = newAdvisor.DropTarget.DataContext;
            else
            {
                var advisor = newAdvisor as DropTargetAdvisor;
                if (advisor != null)
                {
                    advisor.DropFeedbackForValidData = TreeViewDropFeedbackHelper.CreateGeneralDropFeedbackView(this);
                    advisor.DropFeedbackForValidData.DataContext = newAdvisor.DropTarget.DataContext;
                }
            }
        }

        /// <summary>
        /// Runs when an advisor changes its drop target. The new target's feedback is refreshed
        /// before its drop handlers are attached, as when an advisor is first assigned.
        /// </summary>
        void OnDropAdvisorDropTargetChangedEventHandler(object sender, EventArgs e)
        {
            var advisor = sender as IDropTargetAdvisor;
            if (advisor.DropTarget != null)
            {
                if (!UseCustomDropTarget && advisor.DropTarget != AssociatedObject)
                    throw new ArgumentException("if not using custom drop target, one should not be set");

                InitializeDropFeedback(advisor);
                AttachDropEvents(advisor.DropTarget);
            }
            else
                DetachDropEvents(advisor.DropTarget);
        }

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
        
        #region Drop events

        /// <summary>
        /// Marks the event handled only when the data holds tags or a repository; any other data is
        /// left unhandled.
        /// </summary>
        protected override void OnDropTargetPreviewDragEnter(object sender, DragEventArgs e)
        {
            base.OnDropTargetPreviewDragEnter(sender, e);

            e.Handled = this.CanDrop(e.Data);
        }

        protected override void OnDropTargetPreviewDragOver(object sender, DragEventArgs e)
        {
            // Drop effects are set first, so CreateOrUpdateInsertionAdorners can still override
            // them to None for data that cannot be dropped.
            UpdateDropEffects(e);

			// The sender is the element the drop handlers were attached to, which is also the
			// reference frame for positioning the preview adorner.
			var dropTarget = (FrameworkElement)sender;

            // Only behaviors marked as item inserters compute insertion positions. This path
            // dereferences TargetItemsControl, so an inserter needs one set.
            if (IsItemInserter)
                CreateOrUpdateInsertionAdorners(dropTarget, e);

            PositionAdorner(dropTarget, e.GetPosition(dropTarget), e);

            AutoScroll(e);

            e.Handled = this.CanDrop(e.Data);
        }
        
        /// <summary>
        /// Undoes everything drag-over built: the preview adorner, the insertion adorner and the
        /// expander. It then tells the advisor to leave drop mode.
        /// </summary>
        protected override void OnDropTargetPreviewDragLeave(object sender, DragEventArgs e)
        {
            UpdateDropEffects(e);

            RemovePreviewAdorner();
            RemoveInsertionAdorner();
            DetachExpander();

            this.DropTargetAdvisor.LeaveDropMode();

            e.Handled = this.CanDrop(e.Data);
        }

        protected override void OnDropTargetPreviewDrop(object sender, DragEventArgs e)
        {
            UpdateDropEffects(e);

            RemovePreviewAdorner();
            RemoveInsertionAdorner();
            DetachExpander();

            // The advisor completes the drop before leaving drop mode. The visuals are already
            // removed by then.
            this.DropTargetAdvisor.CompleteDrop(e.Data);
            this.DropTargetAdvisor.LeaveDropMode();

            e.Handled = this.CanDrop(e.Data);
        }

        /// <summary>
        /// Resolves the target item and position, then updates the adorner and feedback. If the
        /// cursor is over no item, the last top-level item is used with After, so data can land
        /// below the list. With no items, or data that cannot be dropped, there is no item. In that
        /// case repository data shows "Create root tag", and anything else shows no feedback.
        /// </summary>
        private void CreateOrUpdateInsertionAdorners(FrameworkElement elt, DragEventArgs e)
        {
            TreeViewItem treeViewItem = null;
            if (!this.CanDrop(e.Data))
                e.Effects = DragDropEffects.None;
            else
            {
                var itemsCount = this.TargetItemsControl.Items.Count;
                if (itemsCount > 0)
                {
                    treeViewItem = this.TryGetTargetTreeViewItem(e);
                    if (treeViewItem == null)
                    {
                        this.InsertPosition = InsertionPosition.After;

                        // ContainerFromIndex returns null when the last container has not been
                        // generated. No adorner or item feedback follows in that case.
                        treeViewItem = this.TargetItemsControl.ItemContainerGenerator.ContainerFromIndex(itemsCount - 1) as TreeViewItem;
                    }
                    else
                        this.InsertPosition = this.GetInsertPosition(treeViewItem, e);
                }
            }

            // An existing adorner keeps the item it was created for and only receives the new
            // position.
            if (mInsertionAdorner != null)
                mInsertionAdorner.InsertPosition = this.InsertPosition;
            else if (treeViewItem != null)
                mInsertionAdorner = new TreeNodeInsertionAdorner(this.InsertPosition, treeViewItem, AdornerLayer.GetAdornerLayer(treeViewItem));

            if (treeViewItem != null)
            {
                this.UpdateDropFeedbackInfo(treeViewItem, e);

                this.DropTargetItemDataContext = treeViewItem.DataContext;
                // Only an AsChild position starts an expander. Before and After leave any running
                // expander alone until drag-leave, drop, or another AsChild item.
                if (this.InsertPosition == InsertionPosition.AsChild)
                    this.AttachExpanderToItem(treeViewItem);

            }
            else if (DataObjectService.ContainsRepository(e.Data))
            {
                this.DropFeedbackOperationText = "Create";
                this.DropFeedbackText = "root tag";
                this.DropFeedbackIcon = Application.Current.TryFindResource("PlusIconGeometry") as Geometry;
            }

        }

        /// <summary>
        /// Walks from the top-level container down through expanded items to the deepest
        /// TreeViewItem under the drag source. Example: for the cursor on C in expanded A &gt;
        /// expanded B &gt; C, the walk goes A, B, then C. C is not expanded, so C is returned. If C
        /// were expanded but the cursor sat on its header, the lookup inside C would give null, and
        /// C would still be returned.
        /// </summary>
        private TreeViewItem TryGetTargetTreeViewItem(DragEventArgs e)
        {
            var droppedElt = (DependencyObject)e.OriginalSource;
            var treeViewItem = this.TargetItemsControl.ContainerFromElement(droppedElt) as TreeViewItem;
            var temp = treeViewItem;

            // A collapsed item ends the descent, because its hidden children cannot be under the
            // cursor.
            while (temp != null && temp.IsExpanded)
            {
                treeViewItem = temp.ContainerFromElement(droppedElt) as TreeViewItem;

                if (treeViewItem == null)
                {
                    treeViewItem = temp;
                    break;
                }

                temp = treeViewItem;
            }

            return treeViewItem;
        }

        /// <summary>
        /// Returning early for the same item keeps one expander running across the many drag-over
        /// events fired while hovering.
        /// </summary>
        private void AttachExpanderToItem(TreeViewItem treeViewItem)
        {
            if (mTreeViewItemExpander != null && mTreeViewItemExpander.Item == treeViewItem)
                return;

            this.DetachExpander();

            mTreeViewItemExpander = new TreeViewItemExpander(treeViewItem);
            mTreeViewItemExpander.Start();
        }

        private void DetachExpander()
        {
            if (mTreeViewItemExpander != null)
            {
                mTreeViewItemExpander.Stop();
                mTreeViewItemExpander = null;
            }
        }

        private void RemoveInsertionAdorner()
        {
            if (mInsertionAdorner != null)
            {
                mInsertionAdorner.Detach();
                mInsertionAdorner = null;
            }
        }

        /// <summary>
        /// Splits the item's height into bands: the top 20% gives Before, up to 60% gives AsChild,
        /// and the rest gives After. Example with ActualHeight 30: Y 5 gives Before (under 6), Y 15
        /// gives AsChild (under 18), and Y 25 gives After.
        /// </summary>
        private InsertionPosition GetInsertPosition(TreeViewItem treeViewItem, DragEventArgs e)
        {
            var pos = e.GetPosition(treeViewItem);

            if (pos.Y < treeViewItem.ActualHeight * 0.2)
                return InsertionPosition.Before;
            else if (pos.Y < treeViewItem.ActualHeight * 0.6)
                return InsertionPosition.AsChild;

            return InsertionPosition.After;
        }

        /// <summary>
        /// Sets the feedback from the kind of data, whether the target tag is a root, and
        /// InsertPosition. Items whose DataContext is not an ITagTreeNodeViewModel leave the
        /// previous feedback unchanged. Example: repository data placed After a non-root tag "B"
        /// whose parent is "A" shows "Create tag in A".
        /// </summary>
        private void UpdateDropFeedbackInfo(TreeViewItem treeViewItem, DragEventArgs e)
        {
            var viewModel = treeViewItem.DataContext as ITagTreeNodeViewModel;
            if (viewModel == null)
                return;

            if (DataObjectService.ContainsRepository(e.Data))
            {
                this.DropFeedbackIcon = Application.Current.TryFindResource("PlusIconGeometry") as Geometry;

                // Repository data dropped into a root tag creates a tag inside it. Placing it
                // before or after a root tag creates a new root tag instead.
                if (viewModel.Tag.IsRoot)
                {
                    if (this.InsertPosition == InsertionPosition.AsChild)
                    {
                        this.DropFeedbackOperationText = "Create tag in";
                        this.DropFeedbackText = viewModel.Tag.Name;
                    }
                    else
                    {
                        this.DropFeedbackOperationText = "Create";
                        this.DropFeedbackText = "root tag";
                    }
                }
                else
                {
                    // For a non-root tag, Before and After refer to its siblings, so the parent's
                    // name is shown.
                    this.DropFeedbackOperationText = "Create tag in";

                    if (this.InsertPosition == InsertionPosition.AsChild)
                        this.DropFeedbackText = viewModel.Tag.Name;
                    else
                        this.DropFeedbackText = viewModel.Tag.Parent.Name;
                }
            }
            else
            {
                // Data that is not a repository, which here means tags, is moved. Before or After
                // a root tag moves it among the roots.
                this.DropFeedbackOperationText = "Move to";
                this.DropFeedbackIcon = Application.Current.TryFindResource("RightArrowOnlyIconGeometry") as Geometry;

                if (viewModel.Tag.IsRoot)
                {
                    if (this.InsertPosition == InsertionPosition.AsChild)
                        this.DropFeedbackText = viewModel.Tag.Name;
                    else
                        this.DropFeedbackText = "Root Tags";
                }
                else
                {
                    if (this.InsertPosition == InsertionPosition.AsChild)
                        this.DropFeedbackText = viewModel.Tag.Name;
                    else
                        this.DropFeedbackText = viewModel.Tag.Parent.Name;
                }
            }
        }

        /// <summary>
        /// Offsets the preview 5 units right of the cursor and 20 units above it. Example: cursor
        /// (100, 50) puts the preview at (105, 30). Nothing happens while the preview adorner does
        /// not exist.
        /// </summary>
        protected override void PositionAdorner(FrameworkElement adornedElement, Point mousePosRelativeToElement, DragEventArgs e)
        {
            if (mDropPreviewAdorner != null)
            {
                mDropPreviewAdorner.PositionX = mousePosRelativeToElement.X + 5;
                mDropPreviewAdorner.PositionY = mousePosRelativeToElement.Y - 20;
                mDropPreviewAdorner.InvalidateArrange();
            }
        }

        #endregion

        #endregion

        #region Drop Verification

        /// <summary>
        /// The only drop rule here: the data must carry tags or a repository.
        /// </summary>
        private bool CanDrop(IDataObject data)
        {
            return DataObjectService.ContainsTags(data) || DataObjectService.ContainsRepository(data);
        }

        #endregion

        #region AutoScroll

        /// <summary>
        /// Scrolling happens only when a TargetItemsControl is set; otherwise the call is skipped.
        /// </summary>
        private void AutoScroll(DragEventArgs e)
        {
            if (this.TargetItemsControl != null)
                DragDropAutoScrollHelper.AutoScroll(this.TargetItemsControl, e);
        }

        #endregion
    }
}
