/*
 * Puts resize thumbs around an element in a 3x3 grid whose outer rows and columns are 15 pixels
 * wide. It builds one thumb for each handle allowed by the mask and turns their drag events into
 * calls on the adorned element's IResizableBase. DragStarted calls BeginResize. Each DragDelta
 * builds a RectResingInfo holding the change along the thumb's allowed axes and passes it to
 * TryUpdateRect. DragCompleted calls EndResize. The grid starts collapsed. Mouse moves over the
 * adorned element show it when the pointer is within the tolerance of any thumb and hide it
 * otherwise. The adorned element must implement IResizableBase, because every drag handler casts
 * to it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using sybelio;

namespace Connecter.Controls
{
    public class ResizingAdorner : Adorner
    {
        /// <summary>
        /// Значения в пикселях. Расстояние от края объекта, на которое распространяется реакция адорнера. Адорнер показывается, если мы находимся на этом расстоянии от осязаемых объектов 
        /// </summary>
        private const int mTolerance = 50;

        /// <summary>
        /// Changing this after construction does not add or remove thumbs; they are built once in
        /// the constructor.
        /// </summary>
        public RectPos AllowedHandles
        {
            get { return mAllowedHandles; }
            set { mAllowedHandles = value; }
        }

        public ResizingAdorner(RectPos allowedHandles, FrameworkElement adornedElement)
            : base(adornedElement)
        {
            mAllowedHandles = allowedHandles;
            // There is one array slot for each set bit of the mask; BuildSingleAdornerHandle fills
            // the slots in build order through mBuiltThumbs.
            int countThumbs = BitsUtils.CountSetBits((uint)allowedHandles);
            mThumbs = new ResizingThumb[countThumbs];
            

            // Thumb visibility is updated only on mouse moves that the adorned element itself
            // receives.
            adornedElement.MouseMove += OnAdornedElementMouseMove;
            mThumbsContainer = new Grid();
            // The grid starts Collapsed, but HideThumbs later uses Hidden, so after it has been
            // shown once the grid keeps its layout space while invisible.
            mThumbsContainer.Visibility = System.Windows.Visibility.Collapsed;
            // The 15-pixel outer columns and rows hold the side and corner thumbs; the middle star
            // column and row take whatever size remains.
            mThumbsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            mThumbsContainer.ColumnDefinitions.Add(new ColumnDefinition());
            mThumbsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            mThumbsContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });
            mThumbsContainer.RowDefinitions.Add(new RowDefinition());
            mThumbsContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(15) });

            // Registers the grid as this adorner's only visual child, matching the
            // VisualChildrenCount and GetVisualChild overrides below.
            AddVisualChild(mThumbsContainer);
            BuildAdornerHandles();
        }

        #region private methods
        private void OnAdornedElementMouseMove(object sender, MouseEventArgs e)
        {
            // One thumb inside its trap area is enough to show all the thumbs.
            bool showThumbs = false;
            for (int i = 0; i < mThumbs.Length; ++i)
            {
                ResizingThumb thumb = mThumbs[i];

                Point relMousePos = e.GetPosition(thumb);

                // The trap is the thumb's own bounds grown by mTolerance on every side, in the
                // thumb's coordinates. A 15x15 thumb gives (-50, -50, 115, 115). Before the first
                // layout ActualWidth is 0, so the trap is 100x100 around the thumb's origin.
                Rect thumbTrapRect = new Rect(-mTolerance, -mTolerance, thumb.ActualWidth + mTolerance * 2, thumb.ActualHeight + mTolerance * 2);
                if (thumbTrapRect.Contains(relMousePos))
                {
                    showThumbs = true;
                    break;
                }
            }

            if (showThumbs)
                ShowThumbs();
            else
                HideThumbs();
        }

        private void ShowThumbs()
        {
            mThumbsContainer.Visibility = System.Windows.Visibility.Visible;
        }

        private void HideThumbs()
        {
            mThumbsContainer.Visibility = System.Windows.Visibility.Hidden;
        }

        //returns true if we have to build a thumb on the position
        private bool IsHandleAllowed(RectPos handle)
        {
            // True only when every bit of the handle is present in the mask.
            return (mAllowedHandles & handle) == handle;
        }

        /// <summary>
        /// Side thumbs go in the middle cell of their edge and corner thumbs in the matching corner
        /// cell; the grid's star cell in the middle stays empty.
        /// </summary>
        private void BuildAdornerHandles()
        {
            if (IsHandleAllowed(RectPos.LEFT))
            {
                ResizingThumb thumb = BuildSingleAdornerHandle(RectPos.LEFT);
                Grid.SetColumn(thumb, 0);
                Grid.SetRow(thumb, 1);
            }

            if (IsHandleAllowed(RectPos.TOP))
            {
                ResizingThumb thumb = BuildSingleAdornerHandle(RectPos.TOP);
                Grid.SetColumn(thumb, 1);
                Grid.SetRow(thumb, 0);
            }

            if (IsHandleAllowed(RectPos.RIGHT))
            {
                ResizingThumb thumb = BuildSingleAdornerHandle(RectPos.RIGHT);
                Grid.SetColumn(thumb, 2);
                Grid.SetRow(thumb, 1);
            }

            if (IsHandleAllowed(RectPos.BOTTOM))
            {
                ResizingThumb thumb = BuildSingleAdornerHandle(RectPos.BOTTOM);
                Grid.SetColumn(thumb, 1);
                Grid.SetRow(thumb, 2);
            }

            if (IsHandleAllowed(RectPos.TOP_LEFT))
            {
                ResizingThumb thumb = BuildSingleAdornerHandle(RectPos.TOP_LEFT);
                Grid.SetColumn(thumb, 0);
                Grid.SetRow(thumb, 0);
            }

            if (IsHandleAllowed(RectPos.TOP_RIGHT))
            {
                ResizingThumb thumb = BuildSingleAdornerHandle(RectPos.TOP_RIGHT);
                Grid.SetColumn(thumb, 2);
                Grid.SetRow(thumb, 0);
            }

            if (IsHandleAllowed(RectPos.BOTTOM_RIGHT))
            {
                ResizingThumb thumb = BuildSingleAdornerHandle(RectPos.BOTTOM_RIGHT);
                Grid.SetColumn(thumb, 2);
                Grid.SetRow(thumb, 2);
            }

            if (IsHandleAllowed(RectPos.BOTTOM_LEFT))
            {
                ResizingThumb thumb = BuildSingleAdornerHandle(RectPos.BOTTOM_LEFT);
                Grid.SetColumn(thumb, 0);
                Grid.SetRow(thumb, 2);
            }
        }

        private ResizingThumb BuildSingleAdornerHandle(RectPos handle)
        {
            // The factory throws ArgumentException for any value other than the eight handles.
            ResizingThumb newThumb = ResizingThumbFactory.Build(handle);
            newThumb.DragDelta += ResizingThumbDragDeltaEventHandler;
            newThumb.DragStarted += ResizingThumbDragStartedEventHandler;
            newThumb.DragCompleted += ResizingThumbDragCompletedEventHandler;

            mThumbsContainer.Children.Add(newThumb);

            // This write requires the array built in the constructor to have a slot for every
            // thumb created.
            mThumbs[mBuiltThumbs] = newThumb;
            ++mBuiltThumbs;

            return newThumb;
        }

        private void ResizingThumbDragDeltaEventHandler(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs args)
        {
            // The sender is always a ResizingThumb, because these handlers are attached only in
            // BuildSingleAdornerHandle.
            ResizingThumb handle = sender as ResizingThumb;

            // The change is filtered by the thumb's axes: a HORIZONTAL side thumb dragged
            // diagonally reports its vertical change as 0, so only the width changes.
            double hChange = (handle.Direction & ResizeDir.HORIZONTAL) == ResizeDir.HORIZONTAL ? args.HorizontalChange : 0;
            double vChange = (handle.Direction & ResizeDir.VERTICAL) == ResizeDir.VERTICAL ? args.VerticalChange : 0;

            // Position and direction travel with the change, so the element can tell which edge
            // the change moves.
            RectResingInfo resizingInfo = new RectResingInfo(hChange, vChange, handle.Position, handle.Direction);
            ((IResizableBase)AdornedElement).TryUpdateRect(resizingInfo);
        }

        private void ResizingThumbDragStartedEventHandler(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            ((IResizableBase)AdornedElement).BeginResize();
        }

        private void ResizingThumbDragCompletedEventHandler(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            ((IResizableBase)AdornedElement).EndResize();
        }

        #endregion //private methods

        #region Overrides
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The grid is arranged over the whole adorner area, so the 15-pixel outer bands lie
            // along the adorner's edges.
            mThumbsContainer.Arrange(new Rect(finalSize));
            return finalSize;
        }

        /// <summary>
        /// There is exactly one child, the grid; GetVisualChild ignores the index.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return mThumbsContainer;
        }
        #endregion //Overrides

        #region private vars
        private Grid mThumbsContainer;
        private RectPos mAllowedHandles;
        private ResizingThumb[] mThumbs;
        private int mBuiltThumbs;
        #endregion //private vars
    }
}
