/*
 * Represents a fixed-size round marker placed at a center point. Its radius is a constant 20 that
 * is divided by zoom in every geometric calculation. The color and width setters raise
 * PropertyChanged only, with no undo entries, and Center is a plain auto-property with no
 * notifications. The constructor clamps the center so the circle starts inside the drawing bounds.
 * Placement and moves change only the center, and saving is always allowed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Connecter.UndoRedo;
using Newtonsoft.Json;

using MediaColor = System.Windows.Media.Color;

namespace Connecter.Components.Feedback
{
	public class RoundMarkerMarkup : VisualMarkup
	{
		/// <summary>
		/// Protected fields; derived classes can change them without the setters' notifications.
		/// </summary>
		protected MediaColor mLineColor;
		protected int mLineWidth;
		protected MediaColor mFillColor;

		public override MarkupType Type
		{
			get
			{
				return MarkupType.RoundMarker;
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
				// Color.Equals compares all channels, so an equal color raises nothing.
				if (mLineColor.Equals(value))
					return;

				mLineColor = value;
				OnPropertyChanged("LineColor");
			}
		}
		public int LineWidth
		{
			get
			{
				return mLineWidth;
			}
			set
			{
				if (mLineWidth == value)
					return;

				mLineWidth = value;
				OnPropertyChanged("LineWidth");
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

				mFillColor = value;
				OnPropertyChanged("FillColor");
			}
		}
		public double Radius
		{
			get
			{
				return 20;
			}
		}
		public Point Center
		{
			get;
			set;
		}

		public RoundMarkerMarkup(Rect drawingBounds, int lineWidth, MediaColor lineColor, MediaColor fillColor, Point center, double zoom)
		{
			LineWidth = lineWidth;
			LineColor = lineColor;
			FillColor = fillColor;

			// Clamps the center so the scaled circle fits, comparing the left and top edges with 0
			// and the right and bottom edges with drawingBounds; at zoom 2 the radius is 10, so
			// X=4 becomes 10, and with Right=100, X=95 becomes 90.
			if (center.X < Radius / zoom)
				center.X = Radius / zoom;

			if (center.X > drawingBounds.Right - Radius / zoom)
				center.X = drawingBounds.Right - Radius / zoom;

			if (center.Y < Radius / zoom)
				center.Y = Radius / zoom;

			if (center.Y > drawingBounds.Bottom - Radius / zoom)
				center.Y = drawingBounds.Bottom - Radius / zoom;

			Center = center;
		}

		public override int GetCurrentLineWidth()
		{
			return LineWidth;
		}

		public override bool Contain(Point point, double zoom)
		{
			// mLineWidth is an int, so /2 truncates before the division by zoom; a width of 5 at
			// zoom 1 gives 2.
			var halfWidth = mLineWidth / 2 / zoom;
			var halfHeight = mLineWidth / 2 / zoom;
			// The point is tested against the circle of scaled radius first, then at each integer
			// offset within the half line width.
			var radius = Radius / zoom;

			// Check default
			if (DrawingControlUtility.CheckPointInEllipse(Center, radius, radius, point))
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

						if (DrawingControlUtility.CheckPointInEllipse(Center, radius, radius, irregularPoint))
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
			// The variable named halfLineWidth is the full drawing line width divided by zoom, and
			// it is used as the pen thickness.
			var halfLineWidth = left / zoom;
			var radius = Radius / zoom;

			drawingContext.DrawEllipse(new SolidColorBrush(fillColor), new Pen(new SolidColorBrush(LineColor), halfLineWidth), Center, radius, radius);
		}
		public void UpdateOnDrawing(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds)
		{
			// The marker follows the cursor only while its whole scaled bounding square lies
			// inside drawingBounds; otherwise Center keeps its last value.
			Point topLeft = new Point(currentPoint.X - Radius / zoom, currentPoint.Y - Radius / zoom);
			Point bottomRight = new Point(currentPoint.X + Radius / zoom, currentPoint.Y + Radius / zoom);

			if (drawingBounds.Contains(topLeft) && drawingBounds.Contains(bottomRight))
				this.Center = currentPoint;
		}

		public override void Move(double offsetX, double offsetY, double zoom, Rect drawingBounds)
		{
			var left = offsetX;
			var top = offsetY;

			// The scaled bounding square is passed so the offsets can be adjusted by ref before
			// Center is shifted.
			var topLeft = new Point(Center.X - Radius / zoom, Center.Y - Radius / zoom);
			var bottomRight = new Point(Center.X + Radius / zoom, Center.Y + Radius / zoom);
			DrawingControlUtility.RecalculateOffsetsToFitInBounds(drawingBounds, ref left, ref top, topLeft, bottomRight);

			this.Center = new Point(this.Center.X + left, this.Center.Y + top);
		}

		public override void Resize(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds)
		{
		}

		public override IResizer CreateResizer(double zoom)
		{
			// The resizer is created with the current zoom, because the marker's extent depends on
			// it.
			return new MarkerBoundingBox(this, zoom);
		}

		public override bool IsAvailableToSave()
		{
			return true;
		}
	}
}
