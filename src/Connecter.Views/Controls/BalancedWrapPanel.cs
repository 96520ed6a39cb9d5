/*
 * Lays out an ItemsControl's item containers as a grid of equal-width tiles and scrolls that grid
 * vertically, creating containers only for the rows around the viewport. MeasureOverride works out
 * the tile size, the column and row counts and the total height. It then asks the container
 * generator for the containers of the needed index range, measures them, and stores each one's
 * rectangle in mChildrenLayout. ArrangeOverride places each child at its stored rectangle. The
 * vertical offset is shared between the IScrollInfo members, which change it and invalidate
 * measure, and MeasureOverride, which clamps it, uses it to choose rows and reports viewport and
 * extent to the owning ScrollViewer.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using sybelio;

#endregion

namespace Connecter.Controls
{
    /// <summary>
    /// Arranges and sizes tiles. Tiles have the same width and a height that is
    /// calculated either from the item proportions or from the tile width plus
    /// a height offset.
    /// </summary>
    public class BalancedWrapPanel : VirtualizingPanel, IScrollInfo
    {
        #region Private fields

        /// <summary>
        /// Set by the ScrollViewer through ScrollOwner; null when the panel is not hosted in one,
        /// so every use is null-checked.
        /// </summary>
        private ScrollViewer mScrollOwner;
        /// <summary>
        /// Assigned at the start of realization in MeasureOverride; CleanUpItems reads it, so that
        /// method depends on a prior measure having set it.
        /// </summary>
        private IItemContainerGenerator mGenerator;
        /// <summary>
        /// Resolved once in OnInitialized; MeasureOverride reads its Items.Count, so the panel must
        /// be the items host of an ItemsControl.
        /// </summary>
        private ItemsControl mItemsControl;
        private UIElementCollection mChildren;

        /// <summary>
        /// Arrange rectangle of each realized child, cleared and refilled during every realizing
        /// measure and read back by ArrangeOverride.
        /// </summary>
        private Dictionary<UIElement, Rect> mChildrenLayout;
        /// <summary>
        /// Only the height is written (in UpdateExtentAndViewport), so ExtentWidth reports whatever
        /// width this starts with.
        /// </summary>
        private System.Windows.Size mExtent = new System.Windows.Size(0, 0);
        private System.Windows.Size mViewport = new System.Windows.Size(0, 0);
        /// <summary>
        /// Only Y is clamped and used for layout; X is stored by SetHorizontalOffset but no layout
        /// reads it.
        /// </summary>
        private System.Windows.Point mOffset = new System.Windows.Point(0, 0);

        #endregion private fields

        #region Dependency Properties
        public static readonly DependencyProperty ItemWidthProperty =
            DependencyProperty.Register("ItemWidth", typeof (double), typeof (BalancedWrapPanel),
                new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnItemWidthChanged, CoerceItemWidth));

        [TypeConverter(typeof (LengthConverter))]
        public double ItemWidth
        {
            get { return (double) GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        private static void OnItemWidthChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // do nothig so far...
        }

        /// <summary>
        /// Clamps the tile width to at least 1, which keeps the column division in MeasureOverride
        /// from dividing by a zero tile width.
        /// </summary>
        private static object CoerceItemWidth(DependencyObject d, object value)
        {
            var actual = (double) value;
            return Math.Max(1, actual);
        }

        public static readonly DependencyProperty ItemProportionsProperty =
            DependencyProperty.Register("ItemProportions", typeof (double), typeof (BalancedWrapPanel),
                new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure,
                    OnItemProportionsChanged, CoerceItemProportions));

        public double ItemProportions
        {
            get { return (double) GetValue(ItemProportionsProperty); }
            set { SetValue(ItemProportionsProperty, value); }
        }

        private static void OnItemProportionsChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // do nothig so far...
        }

        /// <summary>
        /// Clamps negative proportions to 0; NaN passes through unchanged because Math.Max returns
        /// NaN, which keeps the NaN default meaning "use width plus ItemHeightOffset".
        /// </summary>
        private static object CoerceItemProportions(DependencyObject d, object value)
        {
            var actual = (double) value;
            return Math.Max(0, actual);
        }

        public static readonly DependencyProperty ItemHeightOffsetProperty =
            DependencyProperty.Register("ItemHeightOffset", typeof (double), typeof (BalancedWrapPanel),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double ItemHeightOffset
        {
            get { return (double) GetValue(ItemHeightOffsetProperty); }
            set { SetValue(ItemHeightOffsetProperty, value); }
        }

        public static readonly DependencyProperty HorizontalSpacingProperty =
            DependencyProperty.Register("HorizontalSpacing", typeof (double), typeof (BalancedWrapPanel),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double HorizontalSpacing
        {
            get { return (double) GetValue(HorizontalSpacingProperty); }
            set { SetValue(HorizontalSpacingProperty, value); }
        }

        public static readonly DependencyProperty VerticalSpacingProperty =
            DependencyProperty.Register("VerticalSpacing", typeof (double), typeof (BalancedWrapPanel),
                new FrameworkPropertyMetadata(Double.NaN, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// NaN (the default) makes MeasureOverride reuse HorizontalSpacing between rows.
        /// </summary>
        public double VerticalSpacing
        {
            get { return (double) GetValue(VerticalSpacingProperty); }
            set { SetValue(VerticalSpacingProperty, value); }
        }

        // columns

        public static readonly DependencyProperty ColumnsProperty =
            DependencyProperty.Register("Columns", typeof (int), typeof (BalancedWrapPanel), new PropertyMetadata(0));

        /// <summary>
        /// A value of 0 or less, or one set with SetCurrentValue, is recomputed from the available
        /// width on every measure; a locally set positive value is kept.
        /// </summary>
        public int Columns
        {
            get { return (int) GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        // rows

        public int Rows { get; private set; }

        #endregion // Dependency Properties

        public BalancedWrapPanel()
        {
            this.mChildrenLayout = new Dictionary<UIElement, Rect>();
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            mItemsControl = ItemsControl.GetItemsOwner(this);
            mChildren = InternalChildren;
        }

        /// <summary>
        /// Scrolls back to the top whenever all children are cleared.
        /// </summary>
        protected override void OnClearChildren()
        {
            SetVerticalOffset(0);
        }

        /// <summary>
        /// If the content fits in the available height the offset is forced to 0; otherwise it is
        /// clamped to [0, extent - available]. For example, extent 480 and height 500 gives 0, and
        /// extent 800, height 500 and offset 400 gives min(400, 300) = 300.
        /// </summary>
        private void EnsureScrollOffsetIsWithinConstrains(System.Windows.Size availableSize, double extentHeight)
        {
            // reset mOffset.Y only if needed
            if (DoubleUtil.LessThanOrClose(extentHeight, availableSize.Height))
            {
                mOffset.Y = 0;
                return;
            }
            double maxVerticalOffset = extentHeight - availableSize.Height; // bottom scroll limit
            mOffset.Y = Math.Min(Math.Max(mOffset.Y, 0), maxVerticalOffset);
        }

        /// <summary>
        /// Notifies the ScrollViewer so its scroll bars pick up the new viewport and extent.
        /// </summary>
        private void UpdateExtentAndViewport(System.Windows.Size pixelMeasuredViewportSize, double extentHeight)
        {
            mViewport.Width = pixelMeasuredViewportSize.Width;
            mViewport.Height = pixelMeasuredViewportSize.Height;
            mExtent.Height = extentHeight;
            if (mScrollOwner != null)
                mScrollOwner.InvalidateScrollInfo();
        }

        /// <summary>
        /// Walks the realized children from last to first so that removing one does not shift the
        /// indices still to be visited.
        /// </summary>
        public void CleanUpItems(int minDesiredGenerated, int maxDesiredGenerated)
        {
            for (int i = mChildren.Count - 1; i >= 0; i--)
            {
                // Offset 0 addresses the i-th realized container itself.
                GeneratorPosition childGeneratorPos = new GeneratorPosition(i, 0);
                int itemIndex = mGenerator.IndexFromGeneratorPosition(childGeneratorPos);
                // A negative index means the container no longer maps to an item, so only its
                // visual is dropped.
                if (itemIndex < 0)
                {
                    RemoveInternalChildRange(i, 1);
                }
                else if (itemIndex < minDesiredGenerated || itemIndex > maxDesiredGenerated)
                {
                    // Containers outside the kept range are released from the generator and
                    // removed from the panel.
                    mGenerator.Remove(childGeneratorPos, 1);
                    RemoveInternalChildRange(i, 1);
                }
            }
        }

        /// <summary>
        /// Needs at least one full tile of finite width; otherwise it falls back to the base
        /// measure and realizes nothing.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            // infinity comes only when measureing the panel inside horizontal or
            // vertical panel,
            // so it doesn't really matter which constraint dimension we check
            // but it's safe enough to check both
            double idealWidth = this.ItemWidth;
            double idealHeight = 0;
            // the second condition is used to let grid distribute space properly
            if (Double.IsPositiveInfinity(constraint.Width) ||
                DoubleUtil.IsZero(constraint.Width) ||
                DoubleUtil.LessThan(constraint.Width, idealWidth))
            {
                return base.MeasureOverride(constraint);
            }
            // Example: width 100 and proportions 1.5 give height 150; with NaN proportions and
            // offset 30 the height is 130.
            double itemProportions = this.ItemProportions;
            if (!Double.IsNaN(itemProportions))
                idealHeight = Math.Round(idealWidth*itemProportions);
            else
                idealHeight = idealWidth + this.ItemHeightOffset;

            var idealTileSize = new System.Windows.Size(idealWidth, idealHeight);

            double defHorizontalSpacing = HorizontalSpacing;
            double vertialSpacing = !Double.IsNaN(VerticalSpacing) ? VerticalSpacing : defHorizontalSpacing;

            // With non-negative spacing and a width of at least one tile, at least one column
            // results. For example, width 530, tile 100 and spacing 10 give floor(540 / 110) = 4.
            int nColumns;
            // auto calculate number of columns when local value is not set
            if (Columns <= 0 || DependencyPropertyHelper.GetValueSource(this, ColumnsProperty).IsCurrent)
            {
                nColumns = (int) Math.Floor((constraint.Width + defHorizontalSpacing)/
                                            (idealWidth + defHorizontalSpacing));
                // SetCurrentValue marks the source as current, so later measures keep recomputing
                // it instead of treating it as a local value.
                SetCurrentValue(ColumnsProperty, nColumns);
            }
            int columns = this.Columns;

            // calculate extent properties
            int rows = (int) Math.Ceiling((double) mItemsControl.Items.Count/columns);
            // Example: 10 items in 4 columns give ceil(2.5) = 3 rows, and with height 150 and
            // spacing 10 the extent is 3 × 150 + 2 × 10 = 470.
            this.Rows = rows;
            double extentHeight = (rows > 0) ? rows*idealHeight + (rows - 1)*vertialSpacing : 0; // total height
            this.EnsureScrollOffsetIsWithinConstrains(constraint, extentHeight);

            //get top row
            int topRowIndex = (int) Math.Floor(VerticalOffset/(idealHeight + vertialSpacing));
            // Row step is height plus vertical spacing. With a step of 160, offset 400 and height
            // 500, the top row is floor(2.5) = 2 and this gives ceil(5.625) = 6. An infinite
            // height realizes every row.
            int nRealizedRows = Double.IsPositiveInfinity(constraint.Height)
                ? rows
                : (int) Math.Ceiling((VerticalOffset + constraint.Height)/(idealHeight + vertialSpacing));

            //now realize only children which are fully or partially visible
            int firstVisibleChildIndex = topRowIndex*columns;
            // Runs from the first item of the top row to the first item of row nRealizedRows + 1.
            // Continuing the example with 4 columns, that is indices 8 to 28, clamped below to the
            // last item.
            int lastVisibleChildIndex = nRealizedRows*columns + columns;

            var itemCount = mItemsControl.Items.Count;
            if (lastVisibleChildIndex >= itemCount) lastVisibleChildIndex = itemCount - 1;

            mGenerator = this.ItemContainerGenerator;
            //position of the first visible item
            int itemIndex = 0;
            if (mGenerator != null)
            {
                // Offset 0 means the item is already realized at child Index; otherwise the item
                // lies Offset positions after realized child Index, so a new container is inserted
                // after it.
                GeneratorPosition startPos = mGenerator.GeneratorPositionFromIndex(firstVisibleChildIndex);
                // actualize the mGenerator giving him forward direction, which means that
                // if the item is not generated by display mGenerator, request new item
                // to mGenerator from items source list
                using (mGenerator.StartAt(startPos, GeneratorDirection.Forward, true))
                {
                    // index from items source
                    int childIndex = firstVisibleChildIndex;
                    // index in the children of balanced wrap panel (realized children),
                    // indicates where in the panel children must be displayed
                    int panelChildIndex = (startPos.Offset == 0) ? startPos.Index : startPos.Index + 1;

                    // Rebuilt from scratch each pass, so ArrangeOverride only finds children
                    // realized by the latest measure.
                    mChildrenLayout.Clear();

                    // as long as lastVisibleChild is not reached
                    while (childIndex <= lastVisibleChildIndex)
                    {
                        // child in items list may not be realized visually, so request it from Generator
                        // response from the mGenerator could be UIElement or
                        // null, if item at the generated position is not realized (
                        // i.e. not realized visually )
                        var child = mGenerator.GenerateNext(out var isNewlyRealized) as UIElement;

                        // if child is newly realized item then add it to children of panel at specified
                        // position
                        if (isNewlyRealized)
                        {
                            // if panelChildIndex is greater or equal to children count, then add newly
                            // generated child
                            if (panelChildIndex >= mChildren.Count)
                            {
                                // Appended when realization has moved past the existing children,
                                // e.g. while scrolling down.
                                AddInternalChild(child);
                            }
                            else
                            {
                                // if panelChildIndex is less than children count, then insert child in the
                                // middle (this happens when newly generated item is inside realized items
                                // interval, i.g. WrapPanel was scrolled and views in visible region
                                // are re-created)
                                InsertInternalChild(panelChildIndex, child);
                            }
                            // Applies the ItemsControl's container preparation, such as styles and
                            // the data context, before the first measure of the child.
                            mGenerator.PrepareItemContainer(child);
                        }

                        // measure child regardless of its realized status
                        child.Measure(idealTileSize);

                        // calculate positions for future arrange
                        var top = (childIndex/columns)*(idealHeight + vertialSpacing) - VerticalOffset;
                        // Column is itemIndex modulo columns. itemIndex starts at 0 while the
                        // first realized item starts a row (a multiple of columns), so both count
                        // columns alike. For example, the sixth realized item with 4 columns sits
                        // in column 1 at left 110.
                        var left = (itemIndex - itemIndex/columns*columns)*(idealWidth + defHorizontalSpacing);
                        // The top is already shifted by the vertical offset, so scrolling works by
                        // moving the arrange rectangles rather than by a transform. Coordinates
                        // are rounded to whole pixels.
                        var childArrangeRect = new Rect(Math.Round(left), Math.Round(top), idealWidth, idealHeight);
                        mChildrenLayout[child] = childArrangeRect;

                        // go to another arrange and measures
                        ++childIndex;
                        ++panelChildIndex;
                        ++itemIndex;
                    }
                    //remove children that are outside visible viewport
                    int nLast = childIndex - 1;
                    // childIndex is one past the last realized item here, so everything outside
                    // [first, nLast] is released.
                    CleanUpItems(firstVisibleChildIndex, nLast);
                } // scope for mGenerator
            }
            
            this.UpdateExtentAndViewport(constraint, extentHeight);

            // Example: 4 columns of 100 with spacing 10 give 4 × 100 + 3 × 10 = 430.
            double extentWidth = columns*idealWidth + (columns - 1)*defHorizontalSpacing;
            extentHeight = (rows == 0) ? 0 : rows*idealHeight + (rows - 1)*vertialSpacing;

            Verify.IsTrue(extentWidth > 0);
            Verify.IsTrue(extentHeight >= 0);
            return new System.Windows.Size(extentWidth, extentHeight);
        }

        /// <summary>
        /// Keeps the panel's children in step with the generator after removals, replacements and
        /// moves; additions and resets are handled by the next measure.
        /// </summary>
        protected override void OnItemsChanged(object sender, ItemsChangedEventArgs args)
        {
            //This is the support for virtualization recycling
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    break;
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    RemoveInternalChildRange(args.Position.Index, args.ItemUICount);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
            }
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize)
        {
            // A zero width skips positioning and defers to the base arrange.
            if (DoubleUtil.IsZero(finalSize.Width))
                return base.ArrangeOverride(finalSize);

            foreach (UIElement child in base.Children)
            {
                // Expects every current child to have a rectangle from the latest measure; the
                // dictionary indexer throws for a child without one.
                child.Arrange(this.mChildrenLayout[child]);
            }

            return finalSize;
        }

        #region IScrollInfo implementation

        /// <summary>
        /// Horizontal scrolling is reported as off and the setter ignores requests to enable it.
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get { return false; }
            set { }
        }

        public bool CanVerticallyScroll
        {
            get { return true; }
            set { }
        }

        public double ExtentHeight
        {
            get { return mExtent.Height; }
        }

        public double ExtentWidth
        {
            get { return mExtent.Width; }
        }

        public double HorizontalOffset
        {
            get { return mOffset.X; }
        }

        /// <summary>
        /// Line scrolling is not done here; each of the four line methods only logs a warning.
        /// </summary>
        public void LineDown()
        {
            Log.Warn("BalancedWrapPanel.LineDown() is called!");
        }

        public void LineLeft()
        {
            Log.Warn("BalancedWrapPanel.LineLeft() is called!");
        }

        public void LineRight()
        {
            Log.Warn("BalancedWrapPanel.LineRight() is called!");
        }

        public void LineUp()
        {
            Log.Warn("BalancedWrapPanel.LineUp() is called!");
        }

        /// <summary>
        /// Returns the rectangle unchanged without scrolling toward the visual.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return rectangle;
        }

        public void MouseWheelDown()
        {
            // Scrolls by 16 pixels per configured wheel line, e.g. 3 lines move 48 pixels.
            // SetVerticalOffset clamps the result.
            SetVerticalOffset(VerticalOffset + SystemParameters.WheelScrollLines*16);
        }

        public void MouseWheelLeft()
        {
            // Horizontal wheel input goes to the page methods, which only log.
            this.PageLeft();
        }

        public void MouseWheelRight()
        {
            this.PageRight();
        }

        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - SystemParameters.WheelScrollLines*16);
        }

        public void PageDown()
        {
            // Pages by one viewport height, using the viewport stored by the last measure.
            SetVerticalOffset(VerticalOffset + ViewportHeight);
        }

        public void PageLeft()
        {
            Log.Warn("BalancedWrapPanel.PageLeft() is called!");
        }

        public void PageRight()
        {
            Log.Warn("BalancedWrapPanel.PageRight() is called!");
        }

        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - ViewportHeight);
        }

        public ScrollViewer ScrollOwner
        {
            get { return mScrollOwner; }
            set { mScrollOwner = value; }
        }

        public void SetHorizontalOffset(double offset)
        {
            // Stored unclamped; with CanHorizontallyScroll false this has no effect on layout.
            mOffset.X = offset;
            InvalidateMeasure();
        }

        public void SetVerticalOffset(double offset)
        {
            // Math.Max is applied last, so when the extent is shorter than the viewport the offset
            // becomes 0 rather than negative.
            mOffset.Y = Math.Max(0, Math.Min(offset, ExtentHeight - ViewportHeight));
            if(mScrollOwner != null)
                mScrollOwner.InvalidateScrollInfo();
            // The new offset only takes effect on the next measure, which recomputes the visible
            // rows and realizes their containers.
            InvalidateMeasure();
        }

        public double VerticalOffset
        {
            get { return mOffset.Y; }
        }

        public double ViewportHeight
        {
            get { return mViewport.Height; }
        }

        public double ViewportWidth
        {
            get { return mViewport.Width; }
        }

        #endregion
    }
}
