/*
 * Represents a filled rectangle defined by two corner points, StartPoint and EndPoint. Drawing,
 * moving and resizing each compute a new pair of corners and pass them to UpdateSize. UpdateSize
 * assigns both properties, so each change raises its own property-changed and undo notification.
 * Hit testing accepts points inside the rectangle or within about half the line width of it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using MediaColor = System.Windows.Media.Color;

namespace Connecter.Components.Feedback
{
	public class RectangleMarkup : MarkupWithFill
	{
		/// <summary>
		/// Draw pushes StartPoint up-left and EndPoint down-right, so these are expected to be the
		/// top-left and bottom-right corners.
		/// </summary>
		private Point mStartPoint;
		private Point mEndPoint;

		public override MarkupType Type
		{
			get
			{
				return MarkupType.Rectangle;
			}
		}
		public Point StartPoint
		{
			get
			{
				return mStartPoint;
			}
			set
			{
				// Point equality compares coordinates, so assigning an equal point records no undo
				// entry.
				if (mStartPoint == value)
					return;

				var oldValue = mStartPoint;
				mStartPoint = value;
				OnPropertyChanged("StartPoint");
				OnUndoablePropertyChanged(UndoRedo.PropertyUndoRedoChange.Create(this, "StartPoint", oldValue, value));
			}
		}
		public Point EndPoint
		{
			get
			{
				return mEndPoint;
			}
			set
			{
				if (mEndPoint == value)
					return;

				var oldValue = mEndPoint;
				mEndPoint = value;
				OnPropertyChanged("EndPoint");
				OnUndoablePropertyChanged(UndoRedo.PropertyUndoRedoChange.Create(this, "EndPoint", oldValue, value));
			}
		}

		public RectangleMarkup(int lineWidth, MediaColor lineColor, MediaColor fillColor, Point startPoint, Point endPoint)
			: base(fillColor, lineColor, lineWidth)
		{
			mStartPoint = startPoint;
			mEndPoint = endPoint;
		}

		public override bool IsAvailableToSave()
		{
			// Either the horizontal or the vertical extent passing ValidateMinMarkupSize is enough
			// to save.
			if (ValidateMinMarkupSize(StartPoint.X, EndPoint.X) || ValidateMinMarkupSize(StartPoint.Y, EndPoint.Y))
				return true;
			else
				return false;
		}

		public override bool Contain(Point point, double zoom)
		{
			// The loops below probe integer offsets from -halfWidth to +halfWidth on both axes, so
			// a click just outside the border still hits; halfWidth 2 probes 24 neighbours.
			var halfWidth = LineWidth / 2;
			var halfHeight = LineWidth / 2;

			// Check default
			if (DrawingControlUtility.CheckPointInRectangleCoordinates(StartPoint, EndPoint, point))
				return true;
			else
			{
				for (var i = halfWidth * (-1); i <= halfWidth; i++)
				{
					for (var j = halfHeight * (-1); j <= halfHeight; j++)
					{
						// The unshifted point was already tested by the first check.
						if (i == 0 && j == 0)
							continue;

						var irregularPoint = new Point(point.X + i, point.Y + j);

						if (DrawingControlUtility.CheckPointInRectangleCoordinates(StartPoint, EndPoint, irregularPoint))
							return true;
					}
				}
			}

			return false;
		}
		public override void Draw(DrawingContext drawingContext, double zoom)
		{
			// Despite its name, halfLineWidth is the full pen thickness; the corners move out by
			// half of it, so start (10,10), end (50,40) and width 4 give the rect (8,8)-(52,42).
			var halfLineWidth = GetLineWidthForDrawing();
			var fillColor = GetFillColorForDrawing();

			var topLeft = new Point(StartPoint.X - halfLineWidth / 2d, StartPoint.Y - halfLineWidth / 2d);
			var bottomRight = new Point(EndPoint.X + halfLineWidth / 2d, EndPoint.Y + halfLineWidth / 2d);
			drawingContext.DrawRectangle(new SolidColorBrush(fillColor),
				new Pen(new SolidColorBrush(LineColor), halfLineWidth), new Rect(topLeft, bottomRight));
		}

		public void UpdateOnDrawing(Point startPoint, Point cursorPosition, double zoom, DrawingMode drawingMode, Rect drawingBounds)
		{
			// NaN placeholders; the real corners come back through the ref arguments.
			Point topLeft = new Point(double.NaN, double.NaN);
			Point bottomRight = new Point(double.NaN, double.NaN);

			DrawingControlUtility.Update4CornersMarkupOnDrawing(startPoint, cursorPosition, drawingMode, drawingBounds, ref topLeft, ref bottomRight);
			UpdateSize(topLeft, bottomRight);
		}
		public override void Move(double offsetX, double offsetY, double zoom, Rect drawingBounds)
		{
			var left = offsetX;
			var top = offsetY;

			// The offsets are passed by ref so the helper can adjust them against drawingBounds
			// before both corners are shifted.
			DrawingControlUtility.RecalculateOffsetsToFitInBounds(drawingBounds, ref left, ref top, StartPoint, EndPoint);

			var topLeft = new Point(StartPoint.X + left, StartPoint.Y + top);
			var bottomRight = new Point(EndPoint.X + left, EndPoint.Y + top);

			UpdateSize(topLeft, bottomRight);
		}
		public override void Resize(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds)
		{
			// The center and half extents are measured from StartPoint; the helper receives them
			// together with the current corners and updates the corners by ref.
			var rectangleCenter = DrawingControlUtility.GetRectangleCenter(StartPoint, EndPoint);
			var boundingBoxWidthHalf = rectangleCenter.X - StartPoint.X;
			var boundingBoxHeightHalf = rectangleCenter.Y - StartPoint.Y;

			Point topLeft = StartPoint;
			Point bottomRight = EndPoint;

			DrawingControlUtility.Resize4CornersMarkup(dragHandleAnchor, cursorPosition, drawingMode, drawingBounds,
				boundingBoxWidthHalf, boundingBoxHeightHalf, rectangleCenter, ref topLeft, ref bottomRight, 15d);

			UpdateSize(topLeft, bottomRight);
		}
		public override IResizer CreateResizer(double zoom)
		{
			return new BoundingBox(this);
		}

		private void UpdateSize(Point topLeft, Point bottomRight)
		{
			// Two separate setter calls produce two undo entries, with StartPoint first.
			StartPoint = topLeft;
			EndPoint = bottomRight;
		}
	}
}
