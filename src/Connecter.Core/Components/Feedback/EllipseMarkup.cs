/*
 * Ellipse markup stored as a center and two radii, with its fill and outline colours handled by
 * MarkupWithFill. Each change to those three values goes through a setter that ignores unchanged
 * values and otherwise raises a change notification and records an undo entry, so moving and
 * resizing produce undoable steps. Interactive drawing and resizing both reduce to a
 * top-left/bottom-right box computed by DrawingControlUtility, and UpdateSize turns that box back
 * into a center and radii.
 */
using System.Windows;
using System.Windows.Media;
using Connecter.UndoRedo;

namespace Connecter.Components.Feedback
{
    public class EllipseMarkup : MarkupWithFill
    {
        public override MarkupType Type
        {
            get
            {
                return MarkupType.Ellipse;
            }
        }

        private double DiameterX
        {
            get
            {
                return RadiusX * 2;
            }
        }

        private double DiameterY
        {
            get
            {
                return RadiusY * 2;
            }
        }

        private double mRadiusX;
        public double RadiusX
        {
            get { return mRadiusX; }
            set
            {
                // The comparison is exact, so assigning the same value records no undo entry and
                // raises no notification; the other setters follow the same pattern.
                if (mRadiusX == value)
                {
                    return;
                }

                var oldValue = mRadiusX;
                mRadiusX = value;

                OnPropertyChanged("RadiusX");
                OnUndoablePropertyChanged(PropertyUndoRedoChange.Create(this, "RadiusX", oldValue, value));
            }
        }

        private double mRadiusY;
        public double RadiusY
        {
            get { return mRadiusY; }
            set
            {
                if (mRadiusY == value)
                {
                    return;
                }

                var oldValue = mRadiusY;
                mRadiusY = value;

                OnPropertyChanged("RadiusY");
                OnUndoablePropertyChanged(PropertyUndoRedoChange.Create(this, "RadiusY", oldValue, value));
            }
        }

        private Point mCenter;
        public Point Center
        {
            get { return mCenter; }
            set
            {
                if (mCenter == value)
                {
                    return;
                }

                var oldValue = mCenter;
                mCenter = value;

                OnPropertyChanged("Center");
                OnUndoablePropertyChanged(PropertyUndoRedoChange.Create(this, "Center", oldValue, value));
            }
        }

        public EllipseMarkup(int lineWidth, Color lineColor, Color fillColor, Point center, double radiusX, double radiusY)
            : base(fillColor, lineColor, lineWidth)
        {
            // The fields are written directly, so constructing the markup records no undo entries.
            mCenter = center;
            mRadiusX = radiusX;
            mRadiusY = radiusY;
        }

        public override bool IsAvailableToSave()
        {
            // A diameter over 15 on either axis is enough. For example, radii 8 and 2 give
            // diameters 16 and 4 and pass, while radii 7 and 7 give 14 and 14 and fail.
            if (DiameterX > 15 || DiameterY > 15)
            {
                return true;
            }

            return false;
        }

        public override bool Contain(Point point, double zoom)
        {
            // The hit area is widened by probing every whole offset in a square of half the line
            // width around the point. For LineWidth 4, the offsets run from -2 to 2 on each axis,
            // which gives 24 extra probes after the direct test.
            var addingPixelsX = LineWidth / 2;
            var addingPixelsY = LineWidth / 2;

            if (DrawingControlUtility.CheckPointInEllipse(Center, RadiusX, RadiusY, point))
            {
                return true;
            }

            for (var x = -1 * addingPixelsX; x <= addingPixelsX; x++)
            {
                for (var y = -1 * addingPixelsY; y <= addingPixelsY; y++)
                {
                    if (x == 0 && y == 0)
                    {
                        continue;
                    }

                    var newPoint = new Point(point.X + x, point.Y + y);
                    if (DrawingControlUtility.CheckPointInEllipse(Center, RadiusX, RadiusY, newPoint))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override void Draw(DrawingContext drawingContext, double zoom)
        {
            var lineWidth = GetLineWidthForDrawing();
            var fillColor = GetFillColorForDrawing();

            // The radii grow by half the pen width, and the stroke is centered on that outline, so
            // it covers from the stored radius outward. For example, radius 20 with width 4 is
            // stroked from 20 to 24.
            var filledRadiusX = RadiusX + lineWidth / 2d;
            var filledRadiusY = RadiusY + lineWidth / 2d;
            drawingContext.DrawEllipse(new SolidColorBrush(fillColor), new Pen(new SolidColorBrush(LineColor), lineWidth), Center, filledRadiusX, filledRadiusY);
        }

        public void UpdateOnDrawing(Point startPoint, Point cursorPosition, double zoom, DrawingMode drawingMode, Rect drawingBounds)
        {
            // Both anchors start as NaN, and the utility fills them from the drag start, cursor,
            // mode and bounds.
            Point currentTopLeftAnchor = new Point(double.NaN, double.NaN);
            Point currentBottomRightAnchor = new Point(double.NaN, double.NaN);
            DrawingControlUtility.Update4CornersMarkupOnDrawing(startPoint, cursorPosition, drawingMode, drawingBounds, ref currentTopLeftAnchor, ref currentBottomRightAnchor);
            UpdateSize(currentTopLeftAnchor, currentBottomRightAnchor);
        }

        public override void Move(double offsetX, double offsetY, double zoom, Rect drawingBounds)
        {
            var newOffsetX = offsetX;
            var newOffsetY = offsetY;

            // The offsets are clamped against the ellipse's bounding box so the whole shape stays
            // inside drawingBounds. Only Center changes, which records a single undo entry.
            var topLeft = new Point(Center.X - RadiusX, Center.Y - RadiusY);
            var bottomRight = new Point(Center.X + RadiusX, Center.Y + RadiusY);
            DrawingControlUtility.RecalculateOffsetsToFitInBounds(drawingBounds, ref newOffsetX, ref newOffsetY, topLeft, bottomRight);

            Center = new Point(Center.X + newOffsetX, Center.Y + newOffsetY);
        }

        public override void Resize(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds)
        {
            var center = Center;
            var currentRadiusX = RadiusX;
            var currentRadiusY = RadiusY;
            Point currentTopLeftAnchor = new Point(Center.X - RadiusX, Center.Y - RadiusY);
            Point currentBottomRightAnchor = new Point(Center.X + RadiusX, Center.Y + RadiusY);
            // The current box and radii are passed with the limit 15, the same figure
            // IsAvailableToSave uses, and the utility rewrites both anchors in place.
            DrawingControlUtility.Resize4CornersMarkup(dragHandleAnchor, cursorPosition, drawingMode, drawingBounds, currentRadiusX, currentRadiusY, center, ref currentTopLeftAnchor, ref currentBottomRightAnchor, 15);
            this.UpdateSize(currentTopLeftAnchor, currentBottomRightAnchor);
        }

        public override IResizer CreateResizer(double zoom)
        {
            return new BoundingBox(this);
        }

        private void UpdateSize(Point topLeft, Point bottomRight)
        {
            // The radii are set first so that Center is computed from the new values. For example,
            // the box (10,20)-(50,40) gives radii 20 and 10 and center (30,30). Each of the three
            // assignments is a separate undo entry.
            RadiusX = (bottomRight.X - topLeft.X) / 2;
            RadiusY = (bottomRight.Y - topLeft.Y) / 2;
            Center = new Point(topLeft.X + RadiusX, topLeft.Y + RadiusY);
        }
    }
}
