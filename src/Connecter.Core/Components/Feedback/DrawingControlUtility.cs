using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Connecter.Components.Feedback
{
    /// <summary>
    /// Result of intersecting two lines: the point where the lines (taken as infinite) cross, and
    /// whether that point lies on both segments.
    /// </summary>
    public struct LineIntersectResult
    {
        public bool IsIntersect { get; private set; }

        public Point IntersectPoint { get; private set; }

        public LineIntersectResult(bool isIntersect, Point intersectPoint)
        {
            IsIntersect = isIntersect;
            IntersectPoint = intersectPoint;
        }
    }

    /// <summary>
    /// Geometry of the markups drawn on a feedback image: hit tests, line and shape measures, and
    /// the drawing and resizing of shapes kept inside the drawing bounds. Drawing modes:
    /// Equalization keeps a square (or the proportions on resize), Centralization grows the shape
    /// around its start or centre, CenteredEqualization does both.
    /// </summary>
    public static class DrawingControlUtility
    {
        private const double Epsilon = 1e-9;

        public static double LineLength(Point start, Point end)
        {
            return (end - start).Length;
        }

        public static Point GetlLineCenter(Point start, Point end)
        {
            return new Point((start.X + end.X) / 2d, (start.Y + end.Y) / 2d);
        }

        public static Point GetRectangleCenter(Point corner, Point oppositeCorner)
        {
            return GetlLineCenter(corner, oppositeCorner);
        }

        /// <summary>
        /// The corners may be given in any order; points on the border are inside.
        /// </summary>
        public static bool CheckPointInRectangleCoordinates(Point corner, Point oppositeCorner, Point point)
        {
            return point.X >= Math.Min(corner.X, oppositeCorner.X) && point.X <= Math.Max(corner.X, oppositeCorner.X)
                && point.Y >= Math.Min(corner.Y, oppositeCorner.Y) && point.Y <= Math.Max(corner.Y, oppositeCorner.Y);
        }

        public static bool CheckPointInEllipse(Point center, double radiusX, double radiusY, Point point)
        {
            if (radiusX <= 0 || radiusY <= 0)
            {
                return false;
            }

            double x = (point.X - center.X) / radiusX;
            double y = (point.Y - center.Y) / radiusY;
            return x * x + y * y <= 1d;
        }

        /// <summary>
        /// True when the point lies within a band of the given width along the segment.
        /// </summary>
        public static bool IsPointContainedInLine(Point start, Point end, double width, Point point)
        {
            return DistanceToSegment(start, end, point) <= width / 2d;
        }

        public static LineIntersectResult CheckLinesIntersect(Point start1, Point end1, Point start2, Point end2)
        {
            Vector d1 = end1 - start1;
            Vector d2 = end2 - start2;
            double denominator = Vector.CrossProduct(d1, d2);
            if (Math.Abs(denominator) < Epsilon)
            {
                // Parallel lines have no single crossing point.
                return new LineIntersectResult(false, new Point(double.NaN, double.NaN));
            }

            Vector between = start2 - start1;
            double t = Vector.CrossProduct(between, d2) / denominator;
            double u = Vector.CrossProduct(between, d1) / denominator;
            var point = start1 + t * d1;
            bool onBoth = t >= -Epsilon && t <= 1 + Epsilon && u >= -Epsilon && u <= 1 + Epsilon;
            return new LineIntersectResult(onBoth, point);
        }

        /// <summary>
        /// Angle in degrees (0 to 180) between the directions of the two lines.
        /// </summary>
        public static double GetAngleBetweenLines(Point start1, Point end1, Point start2, Point end2)
        {
            return Math.Abs(Vector.AngleBetween(end1 - start1, end2 - start2));
        }

        /// <summary>
        /// The point at <paramref name="length"/> from <paramref name="start"/> in the direction
        /// of <paramref name="through"/>.
        /// </summary>
        public static Point GetSecondPointOfLineByLengthAndSlope(Point start, Point through, double length)
        {
            Vector direction = through - start;
            if (direction.Length < Epsilon)
            {
                return start;
            }

            direction.Normalize();
            return start + direction * length;
        }

        /// <summary>
        /// Half side of the square centred on <paramref name="center"/> that the cursor spans:
        /// the smaller of the two distances, as the 45 degree snapping does.
        /// </summary>
        public static double EqualizeWithCentralization(Point center, Point cursorPosition)
        {
            return Math.Min(Math.Abs(cursorPosition.X - center.X), Math.Abs(cursorPosition.Y - center.Y));
        }

        /// <summary>
        /// Cuts a move so that the box from <paramref name="topLeft"/> to
        /// <paramref name="bottomRight"/> stays inside the bounds.
        /// </summary>
        public static void RecalculateOffsetsToFitInBounds(Rect drawingBounds, ref double offsetX, ref double offsetY, Point topLeft, Point bottomRight)
        {
            if (topLeft.X + offsetX < drawingBounds.Left)
            {
                offsetX = drawingBounds.Left - topLeft.X;
            }
            else if (bottomRight.X + offsetX > drawingBounds.Right)
            {
                offsetX = drawingBounds.Right - bottomRight.X;
            }

            if (topLeft.Y + offsetY < drawingBounds.Top)
            {
                offsetY = drawingBounds.Top - topLeft.Y;
            }
            else if (bottomRight.Y + offsetY > drawingBounds.Bottom)
            {
                offsetY = drawingBounds.Bottom - bottomRight.Y;
            }
        }

        /// <summary>
        /// The end of a line from <paramref name="fixedPoint"/> towards the cursor, cut where the
        /// line leaves the bounds.
        /// </summary>
        public static Point GetHandledPointOfLineToFitInBounds(Point fixedPoint, Point cursorPosition, Rect drawingBounds)
        {
            if (drawingBounds.Contains(cursorPosition))
            {
                return cursorPosition;
            }

            double distance = LineLength(fixedPoint, cursorPosition);
            var handledPoint = drawingBounds.FindNearestLeftPoint(fixedPoint, cursorPosition, ref distance);
            handledPoint = drawingBounds.FindNearestTopPoint(fixedPoint, handledPoint, ref distance);
            handledPoint = drawingBounds.FindNearestRightPoint(fixedPoint, handledPoint, ref distance);
            handledPoint = drawingBounds.FindNearestBottomPoint(fixedPoint, handledPoint, ref distance);
            return handledPoint;
        }

        /// <summary>
        /// As <see cref="GetHandledPointOfLineToFitInBounds"/>, with the line snapped to the
        /// nearest multiple of 45 degrees (0 degrees pointing right, counted upwards).
        /// </summary>
        public static Point GetHandledPointOfLineWithEqualizationToFitInBounds(Point fixedPoint, Point cursorPosition, Rect drawingBounds)
        {
            double angle = Math.Atan2(fixedPoint.Y - cursorPosition.Y, cursorPosition.X - fixedPoint.X) * 180d / Math.PI;
            int sector = (int)Math.Round((angle < 0 ? angle + 360d : angle) / 45d) % 8;
            switch (sector)
            {
                case 0: return drawingBounds.ClampTo0Degrees(cursorPosition, fixedPoint);
                case 1: return drawingBounds.ClampTo45Degrees(cursorPosition, fixedPoint);
                case 2: return drawingBounds.ClampTo90Degrees(cursorPosition, fixedPoint);
                case 3: return drawingBounds.ClampTo135Degrees(cursorPosition, fixedPoint);
                case 4: return drawingBounds.ClampTo180Degrees(cursorPosition, fixedPoint);
                case 5: return drawingBounds.ClampTo225Degrees(cursorPosition, fixedPoint);
                case 6: return drawingBounds.ClampTo270Degrees(cursorPosition, fixedPoint);
                default: return drawingBounds.ClampTo315Degrees(cursorPosition, fixedPoint);
            }
        }

        /// <summary>
        /// The box of a rectangle or ellipse being drawn from <paramref name="startPoint"/> to the
        /// cursor, kept inside the bounds.
        /// </summary>
        public static void Update4CornersMarkupOnDrawing(Point startPoint, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds, ref Point topLeft, ref Point bottomRight)
        {
            var cursor = ClampToBounds(cursorPosition, drawingBounds);
            switch (drawingMode)
            {
                case DrawingMode.Equalization:
                {
                    double side = Math.Min(Math.Abs(cursor.X - startPoint.X), Math.Abs(cursor.Y - startPoint.Y));
                    var corner = new Point(startPoint.X + Math.Sign(cursor.X - startPoint.X) * side, startPoint.Y + Math.Sign(cursor.Y - startPoint.Y) * side);
                    SetCorners(startPoint, corner, ref topLeft, ref bottomRight);
                    break;
                }
                case DrawingMode.Centralization:
                {
                    double offsetX;
                    double offsetY;
                    bool left = cursorPosition.X < startPoint.X;
                    bool top = cursorPosition.Y < startPoint.Y;
                    if (left && top)
                        drawingBounds.ClipOffsetsToTopLeftAndBottomRight(startPoint, cursorPosition, out offsetX, out offsetY);
                    else if (!left && top)
                        drawingBounds.ClipOffsetsToTopRightAndBottomLeft(startPoint, cursorPosition, out offsetX, out offsetY);
                    else if (left)
                        drawingBounds.ClipOffsetsToBottomLeftAndTopRight(startPoint, cursorPosition, out offsetX, out offsetY);
                    else
                        drawingBounds.ClipOffsetsToBottomRightAndTopLeft(startPoint, cursorPosition, out offsetX, out offsetY);
                    topLeft = new Point(startPoint.X - offsetX, startPoint.Y - offsetY);
                    bottomRight = new Point(startPoint.X + offsetX, startPoint.Y + offsetY);
                    break;
                }
                case DrawingMode.CenteredEqualization:
                {
                    double offset = drawingBounds.ClipOffsetToEdgesWithCenteredEqualization(startPoint, cursorPosition);
                    topLeft = new Point(startPoint.X - offset, startPoint.Y - offset);
                    bottomRight = new Point(startPoint.X + offset, startPoint.Y + offset);
                    break;
                }
                default:
                    SetCorners(startPoint, cursor, ref topLeft, ref bottomRight);
                    break;
            }
        }

        /// <summary>
        /// Resizes a box (a rectangle or ellipse of the given half sizes around
        /// <paramref name="center"/>) by dragging one of its handles, keeping it inside the bounds
        /// and no smaller than <paramref name="minSize"/> on a side.
        /// </summary>
        public static void Resize4CornersMarkup(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds,
            double halfWidth, double halfHeight, Point center, ref Point topLeft, ref Point bottomRight, double minSize)
        {
            var cursor = ClampToBounds(cursorPosition, drawingBounds);
            bool movesLeft = dragHandleAnchor == DragHandleAnchor.TopLeft || dragHandleAnchor == DragHandleAnchor.MiddleLeft || dragHandleAnchor == DragHandleAnchor.BottomLeft;
            bool movesRight = dragHandleAnchor == DragHandleAnchor.TopRight || dragHandleAnchor == DragHandleAnchor.MiddleRight || dragHandleAnchor == DragHandleAnchor.BottomRight;
            bool movesTop = dragHandleAnchor == DragHandleAnchor.TopLeft || dragHandleAnchor == DragHandleAnchor.TopCenter || dragHandleAnchor == DragHandleAnchor.TopRight;
            bool movesBottom = dragHandleAnchor == DragHandleAnchor.BottomLeft || dragHandleAnchor == DragHandleAnchor.BottomCenter || dragHandleAnchor == DragHandleAnchor.BottomRight;
            if (!(movesLeft || movesRight || movesTop || movesBottom))
            {
                return;
            }

            bool centralized = drawingMode == DrawingMode.Centralization || drawingMode == DrawingMode.CenteredEqualization;
            bool equalized = drawingMode == DrawingMode.Equalization || drawingMode == DrawingMode.CenteredEqualization;
            double halfMin = minSize / 2d;

            if (centralized)
            {
                double newHalfWidth = (movesLeft || movesRight) ? Math.Max(Math.Abs(cursor.X - center.X), halfMin) : halfWidth;
                double newHalfHeight = (movesTop || movesBottom) ? Math.Max(Math.Abs(cursor.Y - center.Y), halfMin) : halfHeight;
                if (equalized && halfWidth > 0 && halfHeight > 0)
                {
                    double scale = Math.Max(newHalfWidth / halfWidth, newHalfHeight / halfHeight);
                    if (!(movesLeft || movesRight)) scale = newHalfHeight / halfHeight;
                    if (!(movesTop || movesBottom)) scale = newHalfWidth / halfWidth;
                    newHalfWidth = halfWidth * scale;
                    newHalfHeight = halfHeight * scale;
                    double clippedHalfWidth = newHalfWidth;
                    double clippedHalfHeight = newHalfHeight;
                    drawingBounds.ClipHalfWidthHeighWithCentralizationToLeft(center, newHalfWidth, newHalfHeight, ref clippedHalfWidth, ref clippedHalfHeight);
                    drawingBounds.ClipHalfWidthHeightWithCentralizationToTop(center, newHalfWidth, newHalfHeight, ref clippedHalfWidth, ref clippedHalfHeight);
                    drawingBounds.ClipHalfWidthHeighWithCentralizationToRight(center, newHalfWidth, newHalfHeight, ref clippedHalfWidth, ref clippedHalfHeight);
                    drawingBounds.ClipHalfWidthHeightWithCentralizationToBottom(center, newHalfWidth, newHalfHeight, ref clippedHalfWidth, ref clippedHalfHeight);
                    newHalfWidth = clippedHalfWidth;
                    newHalfHeight = clippedHalfHeight;
                }
                else
                {
                    newHalfWidth = Math.Min(newHalfWidth, Math.Min(center.X - drawingBounds.Left, drawingBounds.Right - center.X));
                    newHalfHeight = Math.Min(newHalfHeight, Math.Min(center.Y - drawingBounds.Top, drawingBounds.Bottom - center.Y));
                }

                topLeft = new Point(center.X - newHalfWidth, center.Y - newHalfHeight);
                bottomRight = new Point(center.X + newHalfWidth, center.Y + newHalfHeight);
                return;
            }

            double left = topLeft.X, top = topLeft.Y, right = bottomRight.X, bottom = bottomRight.Y;
            if (movesLeft) left = Math.Min(cursor.X, right - minSize);
            if (movesRight) right = Math.Max(cursor.X, left + minSize);
            if (movesTop) top = Math.Min(cursor.Y, bottom - minSize);
            if (movesBottom) bottom = Math.Max(cursor.Y, top + minSize);

            if (equalized && (movesLeft || movesRight) && (movesTop || movesBottom) && halfWidth > 0 && halfHeight > 0)
            {
                // A corner keeps the proportions: the side that changed less follows the other,
                // measured from the opposite (fixed) corner and cut to the bounds.
                double ratio = halfWidth / halfHeight;
                double width = right - left;
                double height = bottom - top;
                if (width / ratio > height)
                    height = width / ratio;
                else
                    width = height * ratio;
                double roomX = movesLeft ? right - drawingBounds.Left : drawingBounds.Right - left;
                double roomY = movesTop ? bottom - drawingBounds.Top : drawingBounds.Bottom - top;
                double fit = Math.Min(1d, Math.Min(roomX / width, roomY / height));
                width *= fit;
                height *= fit;
                if (movesLeft) left = right - width; else right = left + width;
                if (movesTop) top = bottom - height; else bottom = top + height;
            }

            topLeft = new Point(left, top);
            bottomRight = new Point(right, bottom);
        }

        /// <summary>
        /// Resizes a shape given by points (a free-form line or polyline): its bounding box is
        /// resized as a box and every point is moved proportionally within it.
        /// </summary>
        public static void ResizeMarkupWithPoints(List<Point> points, DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds, double minSize)
        {
            if (points == null || points.Count == 0)
            {
                return;
            }

            var oldTopLeft = new Point(points.Min(p => p.X), points.Min(p => p.Y));
            var oldBottomRight = new Point(points.Max(p => p.X), points.Max(p => p.Y));
            var center = GetRectangleCenter(oldTopLeft, oldBottomRight);
            var topLeft = oldTopLeft;
            var bottomRight = oldBottomRight;
            Resize4CornersMarkup(dragHandleAnchor, cursorPosition, drawingMode, drawingBounds,
                center.X - oldTopLeft.X, center.Y - oldTopLeft.Y, center, ref topLeft, ref bottomRight, minSize);

            double oldWidth = oldBottomRight.X - oldTopLeft.X;
            double oldHeight = oldBottomRight.Y - oldTopLeft.Y;
            for (int i = 0; i < points.Count; i++)
            {
                var p = points[i];
                double x = oldWidth > Epsilon ? topLeft.X + (p.X - oldTopLeft.X) / oldWidth * (bottomRight.X - topLeft.X) : p.X;
                double y = oldHeight > Epsilon ? topLeft.Y + (p.Y - oldTopLeft.Y) / oldHeight * (bottomRight.Y - topLeft.Y) : p.Y;
                points[i] = new Point(x, y);
            }
        }

        private static void SetCorners(Point a, Point b, ref Point topLeft, ref Point bottomRight)
        {
            topLeft = new Point(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
            bottomRight = new Point(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }

        private static Point ClampToBounds(Point point, Rect bounds)
        {
            return new Point(Math.Max(bounds.Left, Math.Min(bounds.Right, point.X)), Math.Max(bounds.Top, Math.Min(bounds.Bottom, point.Y)));
        }

        private static double DistanceToSegment(Point start, Point end, Point point)
        {
            Vector segment = end - start;
            double lengthSquared = segment.LengthSquared;
            if (lengthSquared < Epsilon)
            {
                return LineLength(start, point);
            }

            double t = Math.Max(0d, Math.Min(1d, Vector.Multiply(point - start, segment) / lengthSquared));
            return LineLength(start + t * segment, point);
        }
    }
}
