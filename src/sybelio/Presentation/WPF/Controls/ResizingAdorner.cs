/*
 * Overlays an element with resize grips and turns drags on them into resize calls on that element.
 * The constructor builds a 3 by 3 grid with 10-unit edge cells and a stretching center, adds a
 * thumb for each allowed RectPos in its side or corner cell, and makes the grid the adorner's only
 * visual child. Mouse moves over the adorned element show the grid when the pointer is near any
 * thumb and hide it otherwise. Thumb drag start, delta and completion map to BeginResize,
 * TryUpdateRect and EndResize, so the adorned element has to implement IResizableBase.
 */
namespace sybelio.Presentation.WPF.Controls
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;

	public class ResizingAdorner : Adorner
	{
		/// <summary>
		/// Margin around a thumb within which the pointer reveals the grips. The hit rectangle
		/// starts 50 units left of and above the thumb's origin and is 50 units wider and taller
		/// than the thumb, so for a 10 by 10 thumb it spans -50 to 10 on each axis.
		/// </summary>
		private const int mTolerance = 50;

		private readonly RectPos mAllowedHandles;
		private Grid mThumbsContainer;

		private ResizingThumb[] mThumbs;
		/// <summary>
		/// Count of thumbs stored so far in mThumbs; BuildSingleAdornerHandle uses it as the next
		/// free slot.
		/// </summary>
		private int mBuildThumbs;

		public ResizingAdorner(RectPos _allowedHandles, FrameworkElement _adornedElement)
			: base(_adornedElement)
		{
			mAllowedHandles = _allowedHandles;
			// The array is sized from the number of set bits in the mask and is filled in the
			// order the handles are built.
			int hc = BitsUtils.CountSetBits((uint)_allowedHandles);
			mThumbs = new ResizingThumb[hc];

			// Listens on the adorned element, so pointer nearness is judged only while the pointer
			// moves over that element.
			_adornedElement.MouseMove += OnAdornedElementMouseMove;

			mThumbsContainer = new Grid();
			// Starts collapsed, so the grips appear only after the first mouse move near a thumb.
			mThumbsContainer.Visibility = Visibility.Collapsed;
			mThumbsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
			mThumbsContainer.ColumnDefinitions.Add(new ColumnDefinition { /* fill the rest of the adorner */ });
			mThumbsContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
			mThumbsContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
			mThumbsContainer.RowDefinitions.Add(new RowDefinition { /* fill the rest of the adorner */ });
			mThumbsContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });

			// Registers the grid as a visual child; VisualChildrenCount and GetVisualChild expose
			// it, and ArrangeOverride sizes it.
			AddVisualChild(mThumbsContainer);

			BuildAdornerHandles();
		}

		private void OnAdornedElementMouseMove(object sender, MouseEventArgs e)
		{
			for (int i = 0; i < mThumbs.Length; ++i)
			{
				ResizingThumb thumb = mThumbs[i];
				// The position is taken relative to the thumb so that the hit rectangle can be
				// written in the thumb's own coordinates.
				Point point = e.GetPosition(thumb);

				// check tolerance value
				Rect hitRect = new Rect(-mTolerance, -mTolerance, thumb.ActualWidth + mTolerance, thumb.ActualHeight + mTolerance);
				if (hitRect.Contains(point))
				{
					ShowThumbs();
					return;
				}
			}

			HideThumbs();
		}

		private void ShowThumbs()
		{
			mThumbsContainer.Visibility = Visibility.Visible;
		}

		private void HideThumbs()
		{
			mThumbsContainer.Visibility = Visibility.Hidden;
		}

		private bool IsHandleAllowed(RectPos _checked)
		{
			// A handle counts as allowed only when all of its bits are in the mask.
			return (mAllowedHandles & _checked) == _checked;
		}
		
		/// <summary>
		/// Places each allowed handle in its grid cell: sides in the middle row or column, corners
		/// in the four corner cells.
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

		private ResizingThumb BuildSingleAdornerHandle(RectPos _handle)
		{
			var thumb = ResizingThumbFactory.Build(_handle);

			thumb.DragDelta += ResizingThumbDragDeltaEventHandler;
			thumb.DragStarted += ResizingThumbDragStartedEventHandler;
			thumb.DragCompleted += ResizingThumbDragCompletedEventHandler;
			mThumbsContainer.Children.Add(thumb);

			mThumbs[mBuildThumbs] = thumb;
			++mBuildThumbs;

			return thumb;
		}

		private void ResizingThumbDragDeltaEventHandler(object sender, DragDeltaEventArgs args)
		{
			ResizingThumb thumb = sender as ResizingThumb;

			// Drops any component the thumb may not move along. Example: dragging a TOP thumb by
			// (5, -8) sends a width change of 0 and a height change of -8.
			double horizontalChange = (thumb.Direction & ResizeDir.HORIZONTAL) == ResizeDir.HORIZONTAL ? args.HorizontalChange : 0;
			double verticalChange = (thumb.Direction & ResizeDir.VERTICAL) == ResizeDir.VERTICAL ? args.VerticalChange : 0;

			RectResingInfo irs = new RectResingInfo(horizontalChange, verticalChange, thumb.Position, thumb.Direction);
			((IResizableBase)AdornedElement).TryUpdateRect(irs); 
		}

		/// <summary>
		/// Together with the completed handler, this brackets the TryUpdateRect calls with
		/// BeginResize and EndResize; each cast throws InvalidCastException if the adorned element
		/// is not an IResizableBase.
		/// </summary>
		private void ResizingThumbDragStartedEventHandler(object sender, DragStartedEventArgs e)
		{
			((IResizableBase)AdornedElement).BeginResize();
		}

		private void ResizingThumbDragCompletedEventHandler(object sender, DragCompletedEventArgs e)
		{
			((IResizableBase)AdornedElement).EndResize();
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			// The grid fills the whole adorner area, so its stretching middle row and column
			// follow the adorned element's size.
			mThumbsContainer.Arrange(new Rect(finalSize));

			return finalSize;
		}

		protected override int VisualChildrenCount
		{
			get
			{
				return 1;
			}
		}

		/// <summary>
		/// The grid is returned for any index, since it is the only child.
		/// </summary>
		protected override Visual GetVisualChild(int index)
		{
			return mThumbsContainer;
		}
	}
}
