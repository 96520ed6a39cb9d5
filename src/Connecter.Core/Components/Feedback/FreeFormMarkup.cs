/*
 * Represents a freehand stroke as a list of points. While drawing, the list grows by one clamped
 * cursor position per update. It is rendered as a smoothed ink stroke, and the axis-aligned
 * bounding box of the points is used for hit testing, for the save check and for keeping moves in
 * bounds. Move and Resize edit the shared list in place and report a copied before-and-after
 * snapshot for undo, while the Points setter reports only when a different list instance is
 * assigned. Every member that calls Min or Max needs at least one point, because LINQ throws on an
 * empty sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Connecter.Components.Feedback
{
	public class FreeFormMarkup : MarkupBase
	{
		/// <summary>
		/// Shared mutable list: UpdateOnDrawing, Move and Resize change its contents without
		/// replacing it.
		/// </summary>
		private List<Point> mPoints;

		public override MarkupType Type
		{
			get
			{
				return MarkupType.FreeForm;
			}
		}
		public List<Point> Points
		{
			get
			{
				return mPoints;
			}
			set
			{
				// Reference comparison: reassigning the same list, even after its contents
				// changed, raises nothing, and only a new list instance produces an undo entry.
				if (object.ReferenceEquals(mPoints, value))
					return;

				var oldValue = mPoints;
				mPoints = value;
				OnPropertyChanged("Points");
				OnUndoablePropertyChanged(UndoRedo.PropertyUndoRedoChange.Create(this, "Points", oldValue, value));
			}
		}

		public FreeFormMarkup(int lineWidth, Color lineColor, List<Point> points)
			: base(lineColor, lineWidth)
		{
			mPoints = points;
		}

		public override bool IsAvailableToSave()
		{
			// Either axis is enough, so a flat horizontal stroke still saves if its X extent
			// passes ValidateMinMarkupSize.
			if (ValidateMinMarkupSize(Points.Min(p => p.X), Points.Max(p => p.X)) ||
				ValidateMinMarkupSize(Points.Min(p => p.Y), Points.Max(p => p.Y)))
				return true;
			else
				return false;
		}

		public override bool Contain(Point point, double zoom)
		{
			// The hit test uses the points' bounding rectangle, not the stroke path, and ignores
			// zoom; for example, points (10,10) and (50,30) give Rect(10,10,40,20), which contains
			// (30,20) even if no segment passes there.
			var left = Points.Min(p => p.X);
			var top = Points.Min(p => p.Y);
			var width = Points.Max(p => p.X) - left;
			var height = Points.Max(p => p.Y) - top;
			var rect = new Rect(left, top, width, height);
			return rect.Contains(point);
		}
		public override void Draw(DrawingContext drawingContext, double zoom)
		{
			// An empty list draws nothing here, unlike the other members, which would throw.
			if (Points.Count > 0)
			{
				// Despite its name, left holds the drawing line width, used as both the width and
				// the height of the ink tip.
				var left = GetLineWidthForDrawing();
				// FitToCurve smooths the polyline through the stylus points.
				var stroke = new System.Windows.Ink.Stroke(new StylusPointCollection(Points.Select(p => new StylusPoint(p.X, p.Y))),
					new System.Windows.Ink.DrawingAttributes()
					{
						Color = LineColor,
						Width = left,
						Height = left,
						FitToCurve = true,
					});

				stroke.Draw(drawingContext);
			}
		}

		public void UpdateOnDrawing(Point startPoint, Point cursorPosition, double zoom, DrawingMode drawingMode, Rect drawingBounds)
		{
			// Clamps the cursor into drawingBounds one axis at a time; with bounds 0..100, X=120
			// becomes 100 and X=-5 becomes 0.
			if (cursorPosition.X < drawingBounds.Left)
				cursorPosition.X = drawingBounds.Left;
			else if (cursorPosition.X > drawingBounds.Right)
				cursorPosition.X = drawingBounds.Right;

			if (cursorPosition.Y < drawingBounds.Top)
				cursorPosition.Y = drawingBounds.Top;
			else if (cursorPosition.Y > drawingBounds.Bottom)
				cursorPosition.Y = drawingBounds.Bottom;

			Points.Add(cursorPosition);
		}

		public override void Move(double offsetX, double offsetY, double zoom, Rect drawingBounds)
		{
			// A copy is taken first because the loop below overwrites the same list that Points
			// returns.
			var oldValue = Points.ToList();
			var points = Points;
			var left = offsetX;
			var top = offsetY;

			// The bounding corners let RecalculateOffsetsToFitInBounds adjust left and top by ref
			// before any point is shifted.
			var topLeft = new Point(Points.Min(p => p.X), Points.Min(p => p.Y));
			var bottomRight = new Point(Points.Max(p => p.X), Points.Max(p => p.Y));

			DrawingControlUtility.RecalculateOffsetsToFitInBounds(drawingBounds, ref left, ref top, topLeft, bottomRight);

			for (var i = 0; i < points.Count(); i++)
			{
				// Point is a struct, so each element is replaced with a shifted copy.
				points[i] = new Point(points[i].X + left, points[i].Y + top);
			}

			// Raised explicitly because the list instance is unchanged, so the Points setter would
			// do nothing.
			OnPropertyChanged("Points");
			OnUndoablePropertyChanged(UndoRedo.PropertyUndoRedoChange.Create(this, "Points", oldValue, Points.ToList()));
		}

		public override void Resize(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds)
		{
			var oldValue = Points.ToList();
			// ResizeMarkupWithPoints receives the live list, so the copy taken above is the only
			// record of the old points.
			DrawingControlUtility.ResizeMarkupWithPoints(Points, dragHandleAnchor, cursorPosition, drawingMode, drawingBounds, 15d);
			OnPropertyChanged("Points");
			OnUndoablePropertyChanged(UndoRedo.PropertyUndoRedoChange.Create(this, "Points", oldValue, Points.ToList()));
		}

		public override IResizer CreateResizer(double zoom)
		{
			return new BoundingBox(this);
		}
	}
}
