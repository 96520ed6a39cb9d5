namespace Connecter.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using sybelio;

    /// <summary>
    /// Represents a custom control capable of having two items separated by a resizable splitter.
    /// </summary>
    [TemplatePart(Name = mSplitterPartName, Type = typeof(Thumb))]
    [TemplatePart(Name = mLayoutGridPartName, Type = typeof(Grid))]
    public class SplitContainer : Control
    {
        #region Template Part Name

        /// <summary>
        /// Names must match the parts in the control template, because GetTemplateChild looks them
        /// up by these strings.
        /// </summary>
        private const string mSplitterPartName = "PART_Splitter";
        private const string mLayoutGridPartName = "PART_LayoutGrid";

        #endregion Template Part Name

        #region Private Fields

        /// <summary>
        /// Set in OnApplyTemplate. They stay null until the template is applied, and the splitter
        /// stays null if the template has no PART_Splitter.
        /// </summary>
        private Thumb mSplitter;
        private Grid mLayoutGrid;
        /// <summary>
        /// Replaced every time an orientation is applied. The drag handlers always act on the
        /// latest pair.
        /// </summary>
        private ColumnDefinition mLeftColumn;
        private ColumnDefinition mRightColumn;
        private RowDefinition mTopRow;
        private RowDefinition mBottomRow;

        #endregion Private Fields

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="Orientation"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty
            = DependencyProperty.Register(
                "Orientation",
                typeof(Orientation),
                typeof(SplitContainer),
                new PropertyMetadata(Orientation.Vertical, new PropertyChangedCallback(OnOrientationPropertyChanged)));

        /// <summary>
        /// Identifies the <see cref="ItemOne"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemOneProperty
            = DependencyProperty.Register(
                "ItemOne",
                typeof(FrameworkElement),
                typeof(SplitContainer),
                new PropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnItemOnePropertyChanged)
                 ));

        /// <summary>
        /// Identifies the <see cref="ItemOneSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemOneSizeProperty
            = DependencyProperty.Register(
                "ItemOneSize",
                typeof(GridLength),
                typeof(SplitContainer));

        /// <summary>
        /// Identifies the <see cref="ItemOneMinSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemOneMinSizeProperty
            = DependencyProperty.Register(
                "ItemOneMinSize",
                typeof(double),
                typeof(SplitContainer),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Identifies the <see cref="ItemOneMaxSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemOneMaxSizeProperty
            = DependencyProperty.Register(
                "ItemOneMaxSize",
                typeof(double),
                typeof(SplitContainer),
                new PropertyMetadata(double.PositiveInfinity));

        /// <summary>
        /// Identifies the <see cref="ItemTwo"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTwoProperty
            = DependencyProperty.Register(
                "ItemTwo",
                typeof(FrameworkElement),
                typeof(SplitContainer),
                new PropertyMetadata(
                    null,
                    new PropertyChangedCallback(OnItemTwoPropertyChanged)
                 ));

        /// <summary>
        /// Identifies the <see cref="ItemTwoSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTwoSizeProperty
            = DependencyProperty.Register(
                "ItemTwoSize",
                typeof(GridLength),
                typeof(SplitContainer));

        /// <summary>
        /// Identifies the <see cref="ItemTwoMinSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTwoMinSizeProperty
            = DependencyProperty.Register(
                "ItemTwoMinSize",
                typeof(double),
                typeof(SplitContainer),
                new PropertyMetadata((double)0));

        /// <summary>
        /// Identifies the <see cref="ItemTwoMaxSize"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ItemTwoMaxSizeProperty
            = DependencyProperty.Register(
                "ItemTwoMaxSize",
                typeof(double),
                typeof(SplitContainer),
                new PropertyMetadata(double.PositiveInfinity));

        #endregion Dependency Properties

        #region Public Properties

        /// <summary>
        /// Indicates whether the <see cref="ItemOne"/> and <see cref="ItemTwo"/> are aligned vertically or horizontally.
        /// </summary>
        public Orientation Orientation
        {
            // Defaults to Vertical, which stacks the items in two rows. Horizontal puts them side
            // by side in two columns.
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// Property changed event handler of <see cref="Orientation"/> dependency property.
        /// </summary>
        private static void OnOrientationPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var splitContainer = (SplitContainer)d;
            if (splitContainer.mLayoutGrid != null)
                splitContainer.ChangeOrientation((Orientation)e.NewValue);
        }

        /// <summary>
        /// Gets or sets the first item of this <see cref="SplitContainer"/>.
        /// </summary>
        public FrameworkElement ItemOne
        {
            get { return (FrameworkElement)GetValue(ItemOneProperty); }
            set { SetValue(ItemOneProperty, value); }
        }

        /// <summary>
        /// Property changed event handler of <see cref="ItemOne"/> dependency property.
        /// </summary>
        private static void OnItemOnePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Keeping each item a logical child lets it take part in logical-tree inheritance such
            // as DataContext and resource lookup through this control.
            var splitContainer = (SplitContainer)d;
            splitContainer.OnChildItemChanged((FrameworkElement)e.OldValue, (FrameworkElement)e.NewValue);
        }

        /// <summary>
        /// Gets or sets the initial size of <see cref="ItemOne"/>.
        /// </summary>
        public GridLength ItemOneSize
        {
            // This property has no registered default, so an unset value equals
            // default(GridLength). The orientation methods then leave the definition at its own
            // default of 1*.
            get { return (GridLength)GetValue(ItemOneSizeProperty); }
            set { SetValue(ItemOneSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum size of <see cref="ItemOne"/>.
        /// </summary>
        public double ItemOneMinSize
        {
            get { return (double)GetValue(ItemOneMinSizeProperty); }
            set { SetValue(ItemOneMinSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum size of <see cref="ItemOne"/>.
        /// </summary>
        public double ItemOneMaxSize
        {
            get { return (double)GetValue(ItemOneMaxSizeProperty); }
            set { SetValue(ItemOneMaxSizeProperty, value); }
        }
        /// <summary>
        /// Gets or sets the second item of this <see cref="SplitContainer"/>.
        /// </summary>
        public FrameworkElement ItemTwo
        {
            get { return (FrameworkElement)GetValue(ItemTwoProperty); }
            set { SetValue(ItemTwoProperty, value); }
        }

        /// <summary>
        /// Property changed event handler of <see cref="ItemTwo"/> dependency property.
        /// </summary>
        private static void OnItemTwoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var splitContainer = (SplitContainer)d;
            splitContainer.OnChildItemChanged((FrameworkElement)e.OldValue, (FrameworkElement)e.NewValue);
        }


        /// <summary>
        /// Gets or sets the initial size of <see cref="ItemTwo"/>.
        /// </summary>
        public GridLength ItemTwoSize
        {
            get { return (GridLength)GetValue(ItemTwoSizeProperty); }
            set { SetValue(ItemTwoSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the minimum size of <see cref="ItemTwo"/>.
        /// </summary>
        public double ItemTwoMinSize
        {
            get { return (double)GetValue(ItemTwoMinSizeProperty); }
            set { SetValue(ItemTwoMinSizeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the maximum size of <see cref="ItemTwo"/>.
        /// </summary>
        public double ItemTwoMaxSize
        {
            get { return (double)GetValue(ItemTwoMaxSizeProperty); }
            set { SetValue(ItemTwoMaxSizeProperty, value); }
        }

        #endregion Public Properties

        /// <summary>
        /// Points the default style at the style keyed by this type. Without a matching style there
        /// is no template, so the grid and splitter parts never exist.
        /// </summary>
        static SplitContainer()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(SplitContainer), new FrameworkPropertyMetadata(typeof(SplitContainer)));
        }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitContainer"/> class.
        /// </summary>
        public SplitContainer()
        {
            Loaded += SplitContainer_Loaded;
        }

        /// <summary>
        /// Loaded event handler of this <see cref="SplitContainer"/>.
        /// </summary>
        private void SplitContainer_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion Constructor

        #region Event Handlers

        /// <summary>
        /// Creates the appropriate row and column definitions, depending on the value of the new <see cref="Orientation"/>.
        /// </summary>
        /// <param name="newOrientation"></param>
        private void ChangeOrientation(Orientation newOrientation)
        {
            // Any value other than Horizontal builds rows.
            if (newOrientation == Orientation.Horizontal)
            {
                ChangeToHorizontalOrientation();
            }
            else
            {
                ChangeToVerticalOrientation();
            }
        }

        /// <summary>
        /// Creates the new column definition, sets its size and minimum and maximum constraints to reflect the values set to <see cref="ItemOneSize"/>, <see cref="ItemOneMinSize"/>, <see cref="ItemOneMaxSize"/>.
        /// Does the same thing for the right column, but with x coordinates respectively to the right column: <see cref="ItemTwoSize"/>, <see cref="ItemTwoMinSize"/>, <see cref="ItemTwoMaxSize"/>.
        /// Attaches the horizontal drag event handlers to <see cref="mSplitter"/>.
        /// </summary>
        private void ChangeToHorizontalOrientation()
        {
            // Fresh definitions on every call, so the drag handlers never touch definitions from
            // an earlier orientation.
            mLeftColumn = new ColumnDefinition();
            // A value is copied only when it differs from the definition's own default:
            // default(GridLength), a zero minimum and an infinite maximum mean "unset".
            if (ItemOneSize != default(GridLength))
                mLeftColumn.Width = ItemOneSize;
            if (!DoubleUtil.IsZero(ItemOneMinSize))
                mLeftColumn.MinWidth = ItemOneMinSize;
            if (!double.IsPositiveInfinity(ItemOneMaxSize))
                mLeftColumn.MaxWidth = ItemOneMaxSize;

            mRightColumn = new ColumnDefinition();
            if (ItemTwoSize != default(GridLength))
                mRightColumn.Width = ItemTwoSize;
            if (!DoubleUtil.IsZero(ItemTwoMinSize))
                mRightColumn.MinWidth = ItemTwoMinSize;
            if (!double.IsPositiveInfinity(ItemTwoMaxSize))
                mRightColumn.MaxWidth = ItemTwoMaxSize;

            // The layout grid is dereferenced without a check, so the template must supply
            // PART_LayoutGrid. Clearing the rows leaves the grid with columns only.
            mLayoutGrid.RowDefinitions.Clear();
            mLayoutGrid.ColumnDefinitions.Add(mLeftColumn);
            mLayoutGrid.ColumnDefinitions.Add(mRightColumn);

            // The splitter part is optional. Without it the sizes stay as set.
            if (mSplitter != null)
            {
                // Removing a handler that is not attached does nothing. Removing all six before
                // adding means repeated template applications or orientation switches never leave
                // duplicate handlers or handlers for the other orientation.
                mSplitter.DragStarted -= OnSplitterDragStartedHorizontal;
                mSplitter.DragStarted -= OnSplitterDragStartedVertical;

                mSplitter.DragDelta -= OnSplitterDragDeltaHorizontal;
                mSplitter.DragDelta -= OnSplitterDragDeltaVertical;

                mSplitter.DragCompleted -= OnSplitterDragCompletedHorizontal;
                mSplitter.DragCompleted -= OnSplitterDragCompletedVertical;

                mSplitter.DragStarted += OnSplitterDragStartedHorizontal;
                mSplitter.DragDelta += OnSplitterDragDeltaHorizontal;
                mSplitter.DragCompleted += OnSplitterDragCompletedHorizontal;
            }
        }

        /// <summary>
        /// Creates the new row definition, sets its size and minimum and maximum constraints to reflect the values set to <see cref="ItemOneSize"/>, <see cref="ItemOneMinSize"/>, <see cref="ItemOneMaxSize"/>.
        /// Does the same thing for the bottom row, but with y coordinates respectively to the bottom row: <see cref="ItemTwoSize"/>, <see cref="ItemTwoMinSize"/>, <see cref="ItemTwoMaxSize"/>.
        /// Attaches the vertical drag event handlers to <see cref="mSplitter"/>.
        /// </summary>
        private void ChangeToVerticalOrientation()
        {
            // Vertical layout: the same mapping as the horizontal case, applied to heights.
            mTopRow = new RowDefinition();
            if (ItemOneSize != default(GridLength))
                mTopRow.Height = ItemOneSize;
            if (!DoubleUtil.IsZero(ItemOneMinSize))
                mTopRow.MinHeight = ItemOneMinSize;
            if (!double.IsPositiveInfinity(ItemOneMaxSize))
                mTopRow.MaxHeight = ItemOneMaxSize;

            mBottomRow = new RowDefinition();
            if (ItemTwoSize != default(GridLength))
                mBottomRow.Height = ItemTwoSize;
            if (!DoubleUtil.IsZero(ItemTwoMinSize))
                mBottomRow.MinHeight = ItemTwoMinSize;
            if (!double.IsPositiveInfinity(ItemTwoMaxSize))
                mBottomRow.MaxHeight = ItemTwoMaxSize;

            // The grid must exist here too. Clearing the columns leaves the grid with rows only.
            mLayoutGrid.ColumnDefinitions.Clear();
            mLayoutGrid.RowDefinitions.Add(mTopRow);
            mLayoutGrid.RowDefinitions.Add(mBottomRow);

            if (mSplitter != null)
            {
                mSplitter.DragStarted -= OnSplitterDragStartedHorizontal;
                mSplitter.DragStarted -= OnSplitterDragStartedVertical;

                mSplitter.DragDelta -= OnSplitterDragDeltaHorizontal;
                mSplitter.DragDelta -= OnSplitterDragDeltaVertical;

                mSplitter.DragCompleted -= OnSplitterDragCompletedHorizontal;
                mSplitter.DragCompleted -= OnSplitterDragCompletedVertical;

                mSplitter.DragStarted += OnSplitterDragStartedVertical;
                mSplitter.DragDelta += OnSplitterDragDeltaVertical;
                mSplitter.DragCompleted += OnSplitterDragCompletedVertical;
            }
        }

        /// <summary>
        /// Replaces the old logical child with the new <see cref="FrameworkElement"/>.
        /// </summary>
        private void OnChildItemChanged(FrameworkElement oldValue, FrameworkElement newValue)
        {
            // A null old value means the item is being set for the first time. A null new value
            // means the item is being removed.
            if (oldValue != null)
            {
                RemoveLogicalChild(oldValue);
            }

            if (newValue != null)
            {
                AddLogicalChild(newValue);
            }
        }

        /// <summary>
        /// Does necessary actions when the template is applied to this <see cref="SplitContainer"/>.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The parts exist only once the template is applied, so the layout is built here
            // rather than in the constructor.
            base.OnApplyTemplate();
            // The direct casts throw InvalidCastException if a part has a different type. A
            // missing part yields null.
            mSplitter = (Thumb)GetTemplateChild(mSplitterPartName);
            mLayoutGrid = (Grid)GetTemplateChild(mLayoutGridPartName);
            ChangeOrientation(Orientation);
        }

        #endregion Event Handlers

        #region Drag Event Handlers

        /// <summary>
        /// Does the necessary drag actions when the drag operation has started and the orientation is horizontal.
        /// </summary>
        private void OnSplitterDragStartedHorizontal(object sender, DragStartedEventArgs e)
        {
            // Pins the left column to its current pixel width and makes the right column a single
            // star. Width.Value is then in pixels, so DragDelta can add pixel changes to it.
            // Example: a left ActualWidth of 300 becomes Width 300px, and the right column takes
            // the rest.
            mLeftColumn.Width = new GridLength(mLeftColumn.ActualWidth);
            mRightColumn.Width = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Does the necessary drag actions when the drag operation has started and the orientation is vertical.
        /// </summary>
        private void OnSplitterDragStartedVertical(object sender, DragStartedEventArgs e)
        {
            // Same as the horizontal case, for row heights.
            mTopRow.Height = new GridLength(mTopRow.ActualHeight);
            mBottomRow.Height = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Does the necessary drag actions when the drag operation is in progress and the orientation is horizontal.
        /// </summary>
        private void OnSplitterDragDeltaHorizontal(object sender, DragDeltaEventArgs e)
        {
            // A move with no horizontal component leaves the width untouched.
            if (DoubleUtil.IsZero(e.HorizontalChange))
            {
                // Nothing to change about the layout of width.
                return;
            }

            // Example: width 300 plus a change of +12 gives 312. A result outside
            // MinWidth..MaxWidth is dropped, not clamped, so the column stays at its last accepted
            // width.
            var newLeftColumnWidth = mLeftColumn.Width.Value + e.HorizontalChange;
            if (newLeftColumnWidth >= mLeftColumn.MinWidth
                && newLeftColumnWidth <= mLeftColumn.MaxWidth)
            {
                mLeftColumn.Width = new GridLength(newLeftColumnWidth);
            }
        }

        /// <summary>
        /// Does the necessary drag actions when the drag operation is in progress and the orientation is vertical.
        /// </summary>
        private void OnSplitterDragDeltaVertical(object sender, DragDeltaEventArgs e)
        {
            // A move with no vertical component leaves the height untouched.
            if (DoubleUtil.IsZero(e.VerticalChange))
            {
                // Nothing to change about the layout of position.
                return;
            }

            // Same rule as the horizontal case: the new height is applied only inside
            // MinHeight..MaxHeight.
            var currentTopHeight = mTopRow.Height.Value + e.VerticalChange;
            if (currentTopHeight >= mTopRow.MinHeight
                && currentTopHeight <= mTopRow.MaxHeight)
            {
                // Having this in an if-statement prevents incorrect resizing
                mTopRow.Height = new GridLength(currentTopHeight);
            }
        }

        /// <summary>
        /// Does the necessary drag actions when the drag operation is completed and the orientation is horizontal.
        /// </summary>
        private void OnSplitterDragCompletedHorizontal(object sender, DragCompletedEventArgs e)
        {
            // The weight to apply is calculated by dividing the actual left and right columns' widths.
            var widthRatio = mLeftColumn.ActualWidth / mRightColumn.ActualWidth;
            if (double.IsInfinity(widthRatio) || double.IsNaN(widthRatio))
                return;

            // Turns the pixel width back into a star weight relative to the right column, which is
            // 1*. The split then keeps its proportion when the container resizes. Example: 300 and
            // 600 give 0.5*, so the left column keeps one third of the space.
            mLeftColumn.Width = new GridLength(widthRatio, GridUnitType.Star);
        }

        /// <summary>
        /// Does the necessary drag actions when the drag operation is completed and the orientation is vertical.
        /// </summary>
        private void OnSplitterDragCompletedVertical(object sender, DragCompletedEventArgs e)
        {
            // The weight to apply is calculated by dividing the actual top and bottom rows' heights.
            var heightRatio = mTopRow.ActualHeight / mBottomRow.ActualHeight;
            if (double.IsInfinity(heightRatio) || double.IsNaN(heightRatio))
                return;

            // Example: heights 200 and 400 give 0.5*, so the top row keeps one third of the
            // height.
            mTopRow.Height = new GridLength(heightRatio, GridUnitType.Star);
        }

        #endregion Drag Event Handlers
    }
}
