/*
 * Represents a rounded square marker with a fixed side of 30, divided by zoom when it is
 * hit-tested or drawn. Create clamps the center to the drawing bounds before construction, and the
 * constructor then assigns the fields directly, so creation produces no notifications. After
 * creation, the LineColor, FillColor and Center setters raise both PropertyChanged and an undo
 * entry. LineWidth and Side are constants excluded from JSON. Placement and moves only reposition
 * Center.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Connecter.UndoRedo;
using Newtonsoft.Json;

using MediaColor = System.Windows.Media.Color;

namespace Connecter.Components.Feedback
{
	public class SquareMarkerMarkup : VisualMarkup
	{
		/// <summary>
		/// Returned by Side; it is the unscaled side length.
		/// </summary>
		private const double DefaultSideSize = 30;
		public static SquareMarkerMarkup Create(Rect drawingBounds, MediaColor lineColor, MediaColor fillColor, Point center, double zoom)
		{
			// 15 is half the default side of 30; at zoom 0.5 the margin becomes 30, so a center X
			// of 10 is moved to 30.
			var left = 15d;
			if (center.X < left / zoom)
				center.X = left / zoom;

			if (center.X > drawingBounds.Right - left / zoom)
				center.X = drawingBounds.Right - left / zoom;

			if (center.Y < left / zoom)
				center.Y = left / zoom;

			if (center.Y > drawingBounds.Bottom - left / zoom)
				center.Y = drawingBounds.Bottom - left / zoom;

			// The constructor writes the fields directly, so no notification or undo entry is
			// produced at creation.
			return new SquareMarkerMarkup(lineColor, fillColor, center);
		}

		private MediaColor mLineColor;
		private MediaColor mFillColor;
		private Point mCenter;

		public override MarkupType Type
		{
			get
			{
				return MarkupType.SquareMarker;
			}
		}
		public MediaColor LineColor
		{
			get
			{
				return mLineColor;
			}
			set
			{
				if (mLineColor.Equals(value))
					return;

				var oldValue = mLineColor;
				mLineColor = value;
				OnPropertyChanged("LineColor");
				OnUndoablePropertyChanged(PropertyUndoRedoChange.Create(this, "LineColor", oldValue, value));
			}
		}
		/// <summary>
		/// Constant 1 and not serialized; GetCurrentLineWidth and Contain both read it.
		/// </summary>
		[JsonIgnore]
		public int LineWidth
		{
			get
			{
				return 1;
			}
		}

		public MediaColor FillColor
		{
			get
			{
				return mFillColor;
			}
			set
			{
				if (mFillColor.Equals(value))
					return;

				var oldValue = mFillColor;
				mFillColor = value;
				OnPropertyChanged("FillColor");
				OnUndoablePropertyChanged(PropertyUndoRedoChange.Create(this, "FillColor", oldValue, value));
			}
		}
		[JsonIgnore]
		public double Side
		{
			get
			{
				return DefaultSideSize;
			}
		}
		public Point Center
		{
			get
			{
				return mCenter;
			}
			set
			{
				// An equal center is ignored, so repeated UpdateOnDrawing calls with the same
				// cursor add no undo entries.
				if (mCenter == value)
					return;

				var oldValue = mCenter;
				mCenter = value;
				OnPropertyChanged("Center");
				OnUndoablePropertyChanged(PropertyUndoRedoChange.Create(this, "Center", oldValue, value));
			}
		}

		public SquareMarkerMarkup(MediaColor lineColor, MediaColor fillColor, Point center)
		{
			mLineColor = lineColor;
			mFillColor = fillColor;
			mCenter = center;
		}

		public override bool IsAvailableToSave()
		{
			return true;
		}

		public override int GetCurrentLineWidth()
		{
			return LineWidth;
		}

		public override bool Contain(Point point, double zoom)
		{
			// With LineWidth 1, the integer division 1/2 gives 0, so both half sizes are 0 and the
			// loops only reach the skipped origin; the result comes from the first rectangle
			// check.
			var halfWidth = LineWidth / 2 / zoom;
			var halfHeight = LineWidth / 2 / zoom;
			// Half the scaled side; zoom 2 gives 7.5, a square 15 units wide.
			var halfSda = Side / 2.0 / zoom;

			var topleft = new Point(Center.X - halfSda, Center.Y - halfSda);
			var bottomright = new Point(Center.X + halfSda, Center.Y + halfSda);

			// Check default
			if (DrawingControlUtility.CheckPointInRectangleCoordinates(topleft, bottomright, point))
				return true;
			else
			{
				for (var i = halfWidth * (-1); i <= halfWidth; i++)
				{
					for (var j = halfHeight * (-1); j <= halfHeight; j++)
					{
						if (i == 0 && j == 0)
							continue;

						var irregularPoint = new Point(point.X + i, point.Y + j);

						if (DrawingControlUtility.CheckPointInRectangleCoordinates(topleft, bottomright, irregularPoint))
							return true;
					}
				}
			}

			return false;
		}
		public override void Draw(DrawingContext drawingContext, double zoom)
		{
			var left = GetLineWidthForDrawing();
			var fillColor = GetFillColorForDrawing(FillColor);
			var halfLineWidth = left / zoom;
			var side = Side / zoom;

			// The square is centered on Center, and its corner radius is one fifth of its width;
			// at zoom 1 the side is 30 and the corners are 6.
			var rect = new Rect(Center.X - side / 2.0, Center.Y - side / 2.0, side, side);
			var corner = rect.Width / 5.0;
			drawingContext.DrawRoundedRectangle(new SolidColorBrush(fillColor),
				new Pen(new SolidColorBrush(LineColor), halfLineWidth), rect, corner, corner);
		}
		public void UpdateOnDrawing(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds)
		{
			var halfSide = Side / 2.0;

			// Center follows the cursor only while the whole scaled square stays inside
			// drawingBounds.
			Point topleft = new Point(currentPoint.X - halfSide / zoom, currentPoint.Y - halfSide / zoom);
			Point bottomright = new Point(currentPoint.X + halfSide / zoom, currentPoint.Y + halfSide / zoom);

			if (drawingBounds.Contains(topleft) && drawingBounds.Contains(bottomright))
				this.Center = currentPoint;
		}
		public override void Move(double offsetX, double offsetY, double zoom, Rect drawingBounds)
		{
			var halfSide = Side / 2.0;
			var left = offsetX;
			var top = offsetY;

			// The scaled square's corners let the helper adjust the offsets by ref before Center
			// is shifted, which records one undo entry.
			Point topLeft = new Point(Center.X - halfSide / zoom, Center.Y - halfSide / zoom);
			Point bottomRight = new Point(Center.X + halfSide / zoom, Center.Y + halfSide / zoom);
			DrawingControlUtility.RecalculateOffsetsToFitInBounds(drawingBounds, ref left, ref top, topLeft, bottomRight);

			this.Center = new Point(this.Center.X + left, this.Center.Y + top);
		}
		public override void Resize(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds)
		{
		}

		public override IResizer CreateResizer(double zoom)
		{
			return new MarkerBoundingBox(this, zoom);
		}
	}
}
