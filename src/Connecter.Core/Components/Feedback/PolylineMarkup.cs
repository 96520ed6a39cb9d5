/*
 * Draws a polyline markup whose point list always starts with two equal points: the first is
 * fixed, and the last is the moving end that UpdateOnDrawing fits to the cursor. AddPoint either
 * fixes the moving end and appends a new one, or closes the shape when the end is near the start.
 * Closedness is read from whether the first and last points are equal, and Draw then chooses
 * between a filled path and separate line segments. Move and Resize edit the list in place and
 * report undo changes from copies taken before and after.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;

namespace Connecter.Components.Feedback
{
	public class PolylineMarkup : MarkupWithFill
	{
		private const int CLOSE_POLYLINE_THRESHOLD = 5;

		private List<Point> mPoints;

		public bool IsClosed
		{
			get
			{
				// Needs at least two points and exact coordinate equality, which ClosePolyline
				// produces by copying the first point into the last slot.
				return Points.Count > 1 && Points.First().X == Points.Last().X && Points.First().Y == Points.Last().Y;
			}
		}
		public override MarkupType Type
		{
			get
			{
				return MarkupType.Polyline;
			}
		}
		public List<Point> Points
		{
			get
			{
				return this.mPoints;
			}
			set
			{
				// Assigning the same instance does nothing; edits made inside the list never pass
				// through this setter, so Move and Resize raise the notifications themselves.
				if (object.ReferenceEquals(this.mPoints, value))
				{
					return;
				}
				// The old list is kept so the undo change can restore it.
				List<Point> mPoints = this.mPoints;
				this.mPoints = value;
				this.OnPropertyChanged("Points");
				this.OnUndoablePropertyChanged(Connecter.UndoRedo.PropertyUndoRedoChange.Create<List<Point>>(this, "Points", mPoints, value));
			}
		}

		public PolylineMarkup(int lineWidth, Color lineColor, Color fillColor, Point startPoint) : base(fillColor, lineColor, lineWidth)
		{
			// Two points from the start, so UpdateOnDrawing always has a previous point and a last
			// point to replace.
			Point startPointCopy = new Point(startPoint.X, startPoint.Y);
			this.Points = new List<Point>
			{
				startPoint,
				startPointCopy
			};
		}

		public override bool IsAvailableToSave()
		{
			// Needs at least three points, and passes if either the horizontal or the vertical
			// extent satisfies ValidateMinMarkupSize.
			if (this.Points.Count > 2 && (ValidateMinMarkupSize(this.Points.Min((Point p) => p.X), this.Points.Max((Point p) => p.X)) || ValidateMinMarkupSize(this.Points.Min((Point p) => p.Y), this.Points.Max((Point p) => p.Y))))
			{
				return true;
			}
			return false;
		}
		public override bool Contain(Point point, double zoom)
		{
			// Hit testing uses the axis-aligned box around all points, not the lines themselves;
			// for points (0,0), (10,0), (10,10) the point (2,8) counts even though no line is near
			// it. Zoom is not used.
			var minX = this.Points.Min((Point p) => p.X);
			var minY = this.Points.Min((Point p) => p.Y);
			var width = this.Points.Max((Point p) => p.X) - minX;
			var height = this.Points.Max((Point p) => p.Y) - minY;
			Rect rect = new Rect(minX, minY, width, height);
			return rect.Contains(point);
		}
		public override void Draw(DrawingContext drawingContext, double zoom)
		{
			if (this.IsClosed)
			{
				this.DrawClosedPolyline(drawingContext);
				return;
			}
			this.DrawOpenedPolyline(drawingContext);
		}

		public void UpdateOnDrawing(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds)
		{
			// Fits the segment from the second-to-last point to the cursor into drawingBounds and
			// writes the result into the last slot; startPoint and zoom are not used.
			Point previousPoint = this.Points[this.Points.Count - 2];
			Point handledPoint = this.Points.Last();
			// A drawing mode not listed here leaves the last point where it was.
			switch (drawingMode)
			{
				case DrawingMode.Normal:
				case DrawingMode.Centralization:
				case DrawingMode.CenteredEqualization:
					handledPoint = DrawingControlUtility.GetHandledPointOfLineToFitInBounds(previousPoint, currentPoint, drawingBounds);
					break;
				case DrawingMode.Equalization:
					handledPoint = DrawingControlUtility.GetHandledPointOfLineWithEqualizationToFitInBounds(previousPoint, currentPoint, drawingBounds);
					break;
			}
			this.Points[this.Points.Count - 1] = handledPoint;
		}

		public override void Move(double offsetX, double offsetY, double zoom, Rect drawingBounds)
		{
			// The points are copied before the in-place shift so the undo record gets separate
			// before and after lists.
			var oldPoints = this.Points.ToList();
			var points = this.Points;
			var minPoint = new Point(this.Points.Min((Point p) => p.X), this.Points.Min((Point p) => p.Y));
			var maxPoint = new Point(this.Points.Max((Point p) => p.X), this.Points.Max((Point p) => p.Y));
			// The offsets are checked against the bounding box of all points, so the whole shape
			// moves as one piece and stays inside drawingBounds.
			DrawingControlUtility.RecalculateOffsetsToFitInBounds(drawingBounds, ref offsetX, ref offsetY, minPoint, maxPoint);
			for (int i = 0; i < points.Count(); i++)
			{
				points[i] = new Point(points[i].X + offsetX, points[i].Y + offsetY);
			}
			this.OnPropertyChanged("Points");
			this.OnUndoablePropertyChanged(Connecter.UndoRedo.PropertyUndoRedoChange.Create<List<Point>>(this, "Points", oldPoints, this.Points.ToList()));
		}
		public override void Resize(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds)
		{
			// As in Move, a copy taken before the in-place resize becomes the undo change's old
			// value.
			var oldPoints = this.Points.ToList();
			DrawingControlUtility.ResizeMarkupWithPoints(this.Points, dragHandleAnchor, cursorPosition, drawingMode, drawingBounds, 15.0);
			this.OnPropertyChanged("Points");
			this.OnUndoablePropertyChanged(Connecter.UndoRedo.PropertyUndoRedoChange.Create<List<Point>>(this, "Points", oldPoints, this.Points.ToList()));
		}
		public override IResizer CreateResizer(double zoom)
		{
			return new BoundingBox(this);
		}

		public void AddPoint()
		{
			Point lastPoint = this.Points.Last();
			// When LineLength from the start to the moving end is 5.0 or less, the end snaps onto
			// the start and the shape closes instead of gaining a vertex.
			if (DrawingControlUtility.LineLength(this.Points.First(), lastPoint) <= 5.0)
			{
				this.ClosePolyline();
				return;
			}
			// Otherwise the current end stays where it is and a copy is appended as the new moving
			// end.
			this.Points.Add(new Point(lastPoint.X, lastPoint.Y));
		}
		public void ClosePolyline()
		{
			Point firstPoint = this.Points.First();
			// Overwrites the last slot instead of appending, so the moving end becomes the closing
			// point and IsClosed turns true.
			this.Points[this.Points.Count - 1] = new Point(firstPoint.X, firstPoint.Y);
		}

		private void DrawClosedPolyline(DrawingContext drawingContext)
		{
			if (this.Points.Count > 0)
			{
				int lineWidthForDrawing = base.GetLineWidthForDrawing();
				PathGeometry pathGeometry = new PathGeometry();
				PathFigure pathFigure = new PathFigure();
				pathFigure.StartPoint = this.Points[0];
				if (this.Points.Count > 1)
				{
					// The segment gets every point, the first included, and because the last point
					// equals the first, the figure ends at its start and can be filled.
					PolyLineSegment pathSegment = new PolyLineSegment(this.Points, true);
					pathFigure.Segments.Add(pathSegment);
				}
				pathGeometry.Figures.Add(pathFigure);
				Pen pen = new Pen(new SolidColorBrush(this.LineColor), lineWidthForDrawing)
				{
					LineJoin = PenLineJoin.Round,
					StartLineCap = PenLineCap.Round,
					EndLineCap = PenLineCap.Round
				};
				Color fillColorForDrawing = base.GetFillColorForDrawing();
				drawingContext.DrawGeometry(new SolidColorBrush(fillColorForDrawing), pen, pathGeometry);
			}
		}
		private void DrawOpenedPolyline(DrawingContext drawingContext)
		{
			if (this.Points.Count > 1)
			{
				Point point = this.Points.First();
				int lineWidthForDrawing = base.GetLineWidthForDrawing();
				// Each segment is drawn as its own line. Inner ends get round caps so the pieces
				// meet smoothly, and the two outer ends stay flat; with three points, segment 1
				// runs flat to round and segment 2 runs round to flat.
				for (int i = 1; i < this.Points.Count; i++)
				{
					Point point2 = this.Points[i];
					Pen pen = new Pen(new SolidColorBrush(this.LineColor), lineWidthForDrawing)
					{
						LineJoin = PenLineJoin.Round,
						StartLineCap = ((i == 1) ? PenLineCap.Flat : PenLineCap.Round),
						EndLineCap = ((i == this.Points.Count - 1) ? PenLineCap.Flat : PenLineCap.Round)
					};
					drawingContext.DrawLine(pen, point, point2);
					point = this.Points[i];
				}
			}
		}
	}
}
