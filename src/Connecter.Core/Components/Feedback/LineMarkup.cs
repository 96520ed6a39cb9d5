/*
 * Straight-line markup defined by two end points, which ArrowMarkup builds on. Drawing and handle
 * dragging follow four modes. Normal and Equalization move one end relative to the other, fixed
 * end. Centralization and CenteredEqualization keep the midpoint fixed and rebuild both ends
 * symmetrically around it. DrawingControlUtility and the Rect Find helpers keep positions inside
 * drawingBounds, and a minimum of 15 (7.5 per half around the center) recurs in saving and
 * resizing. Each accepted end-point change goes through the setters, which raise notifications and
 * record undo entries.
 */
using System;
using System.Windows;
using System.Windows.Media;

using Connecter.UndoRedo;

namespace Connecter.Components.Feedback
{
    public class LineMarkup : MarkupBase
    {
        public override MarkupType Type
        {
            get
            {
                return MarkupType.Line;
            }
        }

        private Point mStartPoint;
        public Point StartPoint
        {
            get { return mStartPoint; }
            set
            {
                // Unchanged values are ignored; otherwise the notification is raised before the
                // undo entry is recorded.
                if (mStartPoint == value)
                {
                    return;
                }

                var oldValue = mStartPoint;
                mStartPoint = value;

                OnPropertyChanged("StartPoint");
                OnUndoablePropertyChanged(PropertyUndoRedoChange.Create(this, "StartPoint", oldValue, value));
            }
        }

        private Point mEndPoint;
        public Point EndPoint
        {
            get { return mEndPoint; }
            set
            {
                if (mEndPoint == value)
                {
                    return;
                }

                var oldValue = mEndPoint;
                mEndPoint = value;

                OnPropertyChanged("EndPoint");
                OnUndoablePropertyChanged(PropertyUndoRedoChange.Create(this, "EndPoint", oldValue, value));
            }
        }

        public LineMarkup(int lineWidth, Color lineColor, Point startPoint, Point endPoint)
            : base(lineColor, lineWidth)
        {
            // The fields are written directly, so construction records no undo entries. A new line
            // may have equal ends, which UpdateOnDrawing treats as a special case.
            mStartPoint = startPoint;
            mEndPoint = endPoint;
        }

        public override bool IsAvailableToSave()
        {
            // This returns true only for a length of at least 15, the same minimum that Resize
            // enforces for Normal and Equalization drags.
            if (DrawingControlUtility.LineLength(StartPoint, EndPoint) >= 15)
            {
                return true;
            }

            return false;
        }
        public override bool Contain(Point point, double zoom)
        {
            // The hit test uses a fixed tolerance of 10 around the segment, whatever the zoom or
            // line width.
            return DrawingControlUtility.IsPointContainedInLine(StartPoint, EndPoint, 10, point);
        }

        public override void Draw(DrawingContext drawingContext, double zoom)
        {
            drawingContext.DrawLine(new Pen(new SolidColorBrush(LineColor), GetLineWidthForDrawing()), StartPoint, EndPoint);
        }

        /// <summary>
        /// Called on each pointer update while the line is first drawn. Normal and Equalization
        /// anchor on the startPoint argument and move only EndPoint, while the centered modes read
        /// the StartPoint property instead.
        /// </summary>
        public void UpdateOnDrawing(Point startPoint, Point currentPoint, double zoom, DrawingMode drawingMode, Rect drawingBounds)
        {
            switch (drawingMode)
            {
                case DrawingMode.Normal:
                    EndPoint = DrawingControlUtility.GetHandledPointOfLineToFitInBounds(startPoint, currentPoint, drawingBounds);
                    break;

                case DrawingMode.Equalization:
                    EndPoint = DrawingControlUtility.GetHandledPointOfLineWithEqualizationToFitInBounds(startPoint, currentPoint, drawingBounds);
                    break;

                case DrawingMode.Centralization:
                    {
                        // Before the first update both ends coincide, so StartPoint itself serves
                        // as the center. After that the line is symmetric about its midpoint, so
                        // using the midpoint keeps the center where the drag began.
                        if (DrawingControlUtility.LineLength(StartPoint, EndPoint) == 0)
                        {
                            DrawWithCentralization(StartPoint, currentPoint, drawingBounds);
                        }
                        else
                        {
                            var center = DrawingControlUtility.GetlLineCenter(StartPoint, EndPoint);
                            DrawWithCentralization(center, currentPoint, drawingBounds);
                        }
                    }
                    break;

                case DrawingMode.CenteredEqualization:
                    {
                        // The center is chosen the same way as for Centralization, and the cursor
                        // is additionally snapped by the equalization helper before the line is
                        // rebuilt.
                        if (DrawingControlUtility.LineLength(StartPoint, EndPoint) == 0)
                        {
                            DrawWithCenteredEqualization(StartPoint, currentPoint, drawingBounds);
                        }
                        else
                        {
                            var center = DrawingControlUtility.GetlLineCenter(StartPoint, EndPoint);
                            DrawWithCenteredEqualization(center, currentPoint, drawingBounds);
                        }
                    }
                    break;
            }
        }

        public override void Move(double offsetX, double offsetY, double zoom, Rect drawingBounds)
        {
            var newOffsetX = offsetX;
            var newOffsetY = offsetY;

            // The offsets are clamped against the axis-aligned box of both ends so neither end
            // leaves drawingBounds. Both ends then shift by the same clamped amounts, which
            // records two undo entries.
            var topLeft = new Point(Math.Min(StartPoint.X, EndPoint.X), Math.Min(StartPoint.Y, EndPoint.Y));
            var bottomRight = new Point(Math.Max(StartPoint.X, EndPoint.X), Math.Max(StartPoint.Y, EndPoint.Y));
            DrawingControlUtility.RecalculateOffsetsToFitInBounds(drawingBounds, ref newOffsetX, ref newOffsetY, topLeft, bottomRight);

            StartPoint = new Point(StartPoint.X + newOffsetX, StartPoint.Y + newOffsetY);
            EndPoint = new Point(EndPoint.X + newOffsetX, EndPoint.Y + newOffsetY);
        }

        public override void Resize(DragHandleAnchor dragHandleAnchor, Point cursorPosition, DrawingMode drawingMode, Rect drawingBounds)
        {
            switch (dragHandleAnchor)
            {
                // When the start handle is dragged in Normal or Equalization mode, EndPoint stays
                // fixed. The new start is accepted only if the line stays at least 15 long;
                // otherwise that drag step changes nothing.
                case DragHandleAnchor.Start:
                    switch (drawingMode)
                    {
                        case DrawingMode.Normal:
                            {
                                var newStartPoint = DrawingControlUtility.GetHandledPointOfLineToFitInBounds(EndPoint, cursorPosition, drawingBounds);
                                if (DrawingControlUtility.LineLength(EndPoint, newStartPoint) >= 15)
                                {
                                    StartPoint = newStartPoint;
                                }
                            }
                            break;

                        case DrawingMode.Equalization:
                            {
                                var newStartPoint = DrawingControlUtility.GetHandledPointOfLineWithEqualizationToFitInBounds(EndPoint, cursorPosition, drawingBounds);
                                if (DrawingControlUtility.LineLength(EndPoint, newStartPoint) >= 15)
                                {
                                    StartPoint = newStartPoint;
                                }
                            }
                            break;

                        case DrawingMode.Centralization:
                            {
                                var newStartPoint = StartPoint;
                                var newEndPoint = EndPoint;
                                // The dragged end is passed first so the helper treats it as the
                                // handled point and the other end as its counterpart. Both
                                // properties are reassigned afterwards, and any unchanged value
                                // records nothing.
                                ResizeWithCentralization(ref newStartPoint, ref newEndPoint, cursorPosition, drawingBounds);

                                StartPoint = newStartPoint;
                                EndPoint = newEndPoint;
                            }
                            break;

                        case DrawingMode.CenteredEqualization:
                            // Only the current StartPoint value is passed, and the method rebuilds
                            // both ends itself. The rebuilt cursor-side end is stored in EndPoint
                            // and its mirror in StartPoint.
                            ResizeWithCenteredEqualization(StartPoint, cursorPosition, drawingBounds);
                            break;
                    }

                    break;

                // This mirrors the Start case with the roles of the two ends swapped.
                case DragHandleAnchor.End:
                    switch (drawingMode)
                    {
                        case DrawingMode.Normal:
                            {
                                var newEndPoint = DrawingControlUtility.GetHandledPointOfLineToFitInBounds(StartPoint, cursorPosition, drawingBounds);
                                if (DrawingControlUtility.LineLength(StartPoint, newEndPoint) >= 15)
                                {
                                    EndPoint = newEndPoint;
                                }
                            }
                            break;

                        case DrawingMode.Equalization:
                            {
                                var newEndPoint = DrawingControlUtility.GetHandledPointOfLineWithEqualizationToFitInBounds(StartPoint, cursorPosition, drawingBounds);
                                if (DrawingControlUtility.LineLength(StartPoint, newEndPoint) >= 15)
                                {
                                    EndPoint = newEndPoint;
                                }
                            }
                            break;

                        case DrawingMode.Centralization:
                            {
                                var newEndPoint = EndPoint;
                                var newStartPoint = StartPoint;
                                // The arguments are swapped relative to the Start case so that
                                // EndPoint is the handled point.
                                ResizeWithCentralization(ref newEndPoint, ref newStartPoint, cursorPosition, drawingBounds);

                                StartPoint = newStartPoint;
                                EndPoint = newEndPoint;
                            }
                            break;

                        case DrawingMode.CenteredEqualization:
                            ResizeWithCenteredEqualization(EndPoint, cursorPosition, drawingBounds);
                            break;
                    }

                    break;
            }
        }

        public override IResizer CreateResizer(double zoom)
        {
            // Lines get a FlatBoundingBox, unlike the BoundingBox used by EllipseMarkup.
            return new FlatBoundingBox(this);
        }

        /// <summary>
        /// Rebuilds the line symmetrically about center, pointing toward the cursor. If center lies
        /// within 1 of any edge of drawingBounds, nothing changes. Otherwise the cursor is clamped
        /// into the bounds, and the opposite end is requested at twice that distance through the
        /// center and clamped too. The first end is then cut back to the second end's distance, so
        /// both halves stay equal. With center (50,50), cursor (80,50) and no clamping, the ends
        /// become (20,50) and (80,50).
        /// </summary>
        private void DrawWithCentralization(Point center, Point cursorPosition, Rect drawingBounds)
        {
            if (DrawingControlUtility.IsPointContainedInLine(drawingBounds.TopLeft, drawingBounds.TopRight, 1, center) ||
                DrawingControlUtility.IsPointContainedInLine(drawingBounds.TopRight, drawingBounds.BottomRight, 1, center) ||
                DrawingControlUtility.IsPointContainedInLine(drawingBounds.BottomLeft, drawingBounds.BottomRight, 1, center) ||
                DrawingControlUtility.IsPointContainedInLine(drawingBounds.TopLeft, drawingBounds.BottomLeft, 1, center))
            {
                return;
            }

            var rightPointOrTop = cursorPosition;

            // distance is passed by ref through the four edge checks, which run in the order top,
            // right, bottom, left against the center, so each check works from the previous
            // result.
            var distance = DrawingControlUtility.LineLength(center, rightPointOrTop);
            if (rightPointOrTop.Y < center.Y)
            {
                rightPointOrTop = drawingBounds.FindNearestTopPoint(center, rightPointOrTop, ref distance);
            }

            if (rightPointOrTop.X > center.X)
            {
                rightPointOrTop = drawingBounds.FindNearestRightPoint(center, rightPointOrTop, ref distance);
            }

            if (rightPointOrTop.Y > center.Y)
            {
                rightPointOrTop = drawingBounds.FindNearestBottomPoint(center, rightPointOrTop, ref distance);
            }

            if (rightPointOrTop.X < center.X)
            {
                rightPointOrTop = drawingBounds.FindNearestLeftPoint(center, rightPointOrTop, ref distance);
            }

            var length = DrawingControlUtility.LineLength(center, rightPointOrTop);

            // Requesting length*2 from the first end through the center places the opposite end
            // across the center at the same distance.
            var leftPointOrBottom = DrawingControlUtility.GetSecondPointOfLineByLengthAndSlope(rightPointOrTop, center, length * 2);
            distance = DrawingControlUtility.LineLength(center, leftPointOrBottom);
            // These side checks compare against the first end rather than the center.
            if (leftPointOrBottom.Y < rightPointOrTop.Y)
            {
                leftPointOrBottom = drawingBounds.FindNearestTopPoint(center, leftPointOrBottom, ref distance);
            }

            if (leftPointOrBottom.X > rightPointOrTop.X)
            {
                leftPointOrBottom = drawingBounds.FindNearestRightPoint(center, leftPointOrBottom, ref distance);
            }

            if (leftPointOrBottom.Y > rightPointOrTop.Y)
            {
                leftPointOrBottom = drawingBounds.FindNearestBottomPoint(center, leftPointOrBottom, ref distance);
            }

            if (leftPointOrBottom.X < rightPointOrTop.X)
            {
                leftPointOrBottom = drawingBounds.FindNearestLeftPoint(center, leftPointOrBottom, ref distance);
            }

            length = DrawingControlUtility.LineLength(center, leftPointOrBottom);
            // Cutting the first end back to the second end's distance keeps the line centered when
            // only one side was clamped by the bounds.
            rightPointOrTop = DrawingControlUtility.GetSecondPointOfLineByLengthAndSlope(center, rightPointOrTop, length);

            // The mirrored end becomes StartPoint and the cursor-side end becomes EndPoint, each
            // with its own undo entry.
            StartPoint = leftPointOrBottom;
            EndPoint = rightPointOrTop;
        }

        private void DrawWithCenteredEqualization(Point center, Point cursorPosition, Rect drawingBounds)
        {
            // The cursor is snapped relative to the fixed center before the symmetric rebuild, so
            // the snapping is measured from the midpoint rather than from an end.
            var handledCursorPosition = DrawingControlUtility.GetHandledPointOfLineWithEqualizationToFitInBounds(center, cursorPosition, drawingBounds);
            DrawWithCentralization(center, handledCursorPosition, drawingBounds);
        }

        private void ResizeWithCentralization(ref Point handledPoint, ref Point otherPoint, Point cursorPosition, Rect drawingBounds)
        {
            // Exact coordinate equality selects the axis-aligned cases, so any other line, however
            // close to vertical or horizontal, takes the sloping path.
            if (handledPoint.X == otherPoint.X)
            {
                ResizeVerticalLineWithCentralization(ref handledPoint, ref otherPoint, cursorPosition, drawingBounds);
            }
            else if (handledPoint.Y == otherPoint.Y)
            {
                ResizeHorizontalLineWithCentralization(ref handledPoint, ref otherPoint, cursorPosition, drawingBounds);
            }
            else
            {
                ResizeSlopingLineWithCentralization(ref handledPoint, ref otherPoint, cursorPosition, drawingBounds);
            }
        }

        private void ResizeWithCenteredEqualization(Point handledPoint, Point cursorPosition, Rect drawingBounds)
        {
            // The center comes from the current ends. If the snapped cursor is at least 7.5 from
            // it, half the 15 minimum, it becomes the new handled end. Otherwise the current end
            // is kept, and the line is rebuilt at its present extent.
            var center = DrawingControlUtility.GetlLineCenter(StartPoint, EndPoint);
            var handledCursorPosition = DrawingControlUtility.GetHandledPointOfLineWithEqualizationToFitInBounds(center, cursorPosition, drawingBounds);
            if (DrawingControlUtility.LineLength(center, handledCursorPosition) >= 7.5)
            {
                handledPoint = handledCursorPosition;
            }

            DrawWithCentralization(center, handledPoint, drawingBounds);
        }

        /// <summary>
        /// Keeps the midpoint's Y fixed and sets the Y of both ends so that the halves are equal,
        /// at least 7.5 each and clamped to the bounds, while X values stay as they are. Only the
        /// ref parameters change, and the caller assigns the properties.
        /// </summary>
        private static void ResizeVerticalLineWithCentralization(ref Point handledPoint, ref Point otherPoint, Point cursorPosition, Rect drawingBounds)
        {
            double offseteddUpwardsAnchor;
            double offseteddDownwardsAnchor;
            var currentCenterPosition = DrawingControlUtility.GetlLineCenter(handledPoint, otherPoint);

            // Case where the handled end is above the center. With center Y 100, bounds 0 to 130
            // and cursor Y 40, the half is 60, the lower end clamps to 130, and the half shrinks
            // to 30, giving a span of 70 to 130. A cursor below the center, such as Y 120, falls
            // to the 7.5 minimum and gives 92.5 to 107.5.
            if (handledPoint.Y < otherPoint.Y)
            {
                offseteddUpwardsAnchor = Math.Max(cursorPosition.Y, drawingBounds.Top);
                var newCenterOffset = Math.Max(currentCenterPosition.Y - offseteddUpwardsAnchor, 7.5);
                offseteddDownwardsAnchor = Math.Min(currentCenterPosition.Y + newCenterOffset, drawingBounds.Bottom);

                // The upper end is recomputed from the possibly clamped lower half, so a bound on
                // one side shortens both halves.
                var newDiagonalLenght = Math.Max(offseteddDownwardsAnchor - currentCenterPosition.Y, 7.5);
                offseteddUpwardsAnchor = currentCenterPosition.Y - newDiagonalLenght;
            }
            else
            {
                // Case where the handled end is below the center: the same steps run mirrored,
                // with the cursor clamped to Bottom and the opposite end to Top.
                offseteddUpwardsAnchor = Math.Min(cursorPosition.Y, drawingBounds.Bottom);
                var newCenterOffset = Math.Max(offseteddUpwardsAnchor - currentCenterPosition.Y, 7.5);
                offseteddDownwardsAnchor = Math.Max(currentCenterPosition.Y - newCenterOffset, drawingBounds.Top);

                var newDiagonalLenght = Math.Max(currentCenterPosition.Y - offseteddDownwardsAnchor, 7.5);
                offseteddUpwardsAnchor = currentCenterPosition.Y + newDiagonalLenght;
            }

            handledPoint = new Point(handledPoint.X, offseteddUpwardsAnchor);
            otherPoint = new Point(otherPoint.X, offseteddDownwardsAnchor);
        }

        /// <summary>
        /// Horizontal counterpart of the vertical case: it keeps the midpoint's X fixed and places
        /// both ends symmetrically, with a minimum half of 7.5 and clamping to Left and Right.
        /// </summary>
        private static void ResizeHorizontalLineWithCentralization(ref Point handledPoint, ref Point otherPoint, Point cursorPosition, Rect drawingBounds)
        {
            double offseteddLeftwardsAnchor;
            double offseteddRightwardsAnchor;
            var currentCenterPosition = DrawingControlUtility.GetlLineCenter(handledPoint, otherPoint);

            // Case where the handled end is left of the center. With center X 100, bounds 0 to 130
            // and cursor X 40, the half is 60, the right end clamps to 130, and the half becomes
            // 30, giving a span of 70 to 130.
            if (handledPoint.X < otherPoint.X)
            {
                offseteddLeftwardsAnchor = Math.Max(cursorPosition.X, drawingBounds.Left);
                var newCenterOffset = Math.Max(currentCenterPosition.X - offseteddLeftwardsAnchor, 7.5);
                offseteddRightwardsAnchor = Math.Min(currentCenterPosition.X + newCenterOffset, drawingBounds.Right);

                var newDiagonalLenght = Math.Max(offseteddRightwardsAnchor - currentCenterPosition.X, 7.5);
                offseteddLeftwardsAnchor = currentCenterPosition.X - newDiagonalLenght;
            }
            else
            {
                offseteddLeftwardsAnchor = Math.Min(cursorPosition.X, drawingBounds.Right);
                var newCenterOffset = Math.Max(offseteddLeftwardsAnchor - currentCenterPosition.X, 7.5);
                offseteddRightwardsAnchor = Math.Max(currentCenterPosition.X - newCenterOffset, drawingBounds.Left);

                var newDiagonalLenght = Math.Max(currentCenterPosition.X - offseteddRightwardsAnchor, 7.5);
                offseteddLeftwardsAnchor = currentCenterPosition.X + newDiagonalLenght;
            }

            handledPoint = new Point(offseteddLeftwardsAnchor, handledPoint.Y);
            otherPoint = new Point(offseteddRightwardsAnchor, otherPoint.Y);
        }

        /// <summary>
        /// Moves both ends along the existing line, symmetric about its midpoint. The cursor is
        /// projected onto the line along the axis the line is less aligned with, then clamped. The
        /// other end is placed opposite at the same distance and clamped, and the first end is cut
        /// back to match, with 7.5 as the minimum half. The result is applied only when the two
        /// halves point in opposite directions; otherwise both ref values stay as they were.
        /// </summary>
        private static void ResizeSlopingLineWithCentralization(ref Point handledPoint, ref Point otherPoint, Point cursorPosition, Rect drawingBounds)
        {
            LineIntersectResult intersectResult;
            // A steep line (|dx| < |dy|) is intersected with a horizontal line through the cursor,
            // and a shallow line with a vertical one; the 100 offset only sets the helper line's
            // direction. For a line through (0,0) and (10,20), a cursor at (7,8) projects to
            // (4,8).
            if (Math.Abs(handledPoint.X - otherPoint.X) < Math.Abs(handledPoint.Y - otherPoint.Y))
            {
                intersectResult = DrawingControlUtility.CheckLinesIntersect(handledPoint, otherPoint, cursorPosition, new Point(cursorPosition.X + 100, cursorPosition.Y));
            }
            else
            {
                intersectResult = DrawingControlUtility.CheckLinesIntersect(handledPoint, otherPoint, cursorPosition, new Point(cursorPosition.X, cursorPosition.Y + 100));
            }

            var rightIntersectPointOrTop = intersectResult.IntersectPoint;

            var currentCenterPosition = DrawingControlUtility.GetlLineCenter(handledPoint, otherPoint);
            var distance = DrawingControlUtility.LineLength(currentCenterPosition, rightIntersectPointOrTop);
            // These edge checks compare against otherPoint, while distance is measured from the
            // center and threaded through by ref.
            if (rightIntersectPointOrTop.Y < otherPoint.Y)
            {
                rightIntersectPointOrTop = drawingBounds.FindNearestTopPoint(currentCenterPosition, rightIntersectPointOrTop, ref distance);
            }

            if (rightIntersectPointOrTop.X > otherPoint.X)
            {
                rightIntersectPointOrTop = drawingBounds.FindNearestRightPoint(currentCenterPosition, rightIntersectPointOrTop, ref distance);
            }

            if (rightIntersectPointOrTop.Y > otherPoint.Y)
            {
                rightIntersectPointOrTop = drawingBounds.FindNearestBottomPoint(currentCenterPosition, rightIntersectPointOrTop, ref distance);
            }

            if (rightIntersectPointOrTop.X < otherPoint.X)
            {
                rightIntersectPointOrTop = drawingBounds.FindNearestLeftPoint(currentCenterPosition, rightIntersectPointOrTop, ref distance);
            }

            var length = Math.Max(DrawingControlUtility.LineLength(currentCenterPosition, rightIntersectPointOrTop), 7.5);

            // The opposite end is requested from the center toward otherPoint at the clamped
            // length, so it lies on the other side of the midpoint.
            var leftIntersectPointOrBottom = DrawingControlUtility.GetSecondPointOfLineByLengthAndSlope(currentCenterPosition, otherPoint, length);
            distance = DrawingControlUtility.LineLength(currentCenterPosition, leftIntersectPointOrBottom);
            if (leftIntersectPointOrBottom.Y < rightIntersectPointOrTop.Y)
            {
                leftIntersectPointOrBottom = drawingBounds.FindNearestTopPoint(currentCenterPosition, leftIntersectPointOrBottom, ref distance);
            }

            if (leftIntersectPointOrBottom.X > rightIntersectPointOrTop.X)
            {
                leftIntersectPointOrBottom = drawingBounds.FindNearestRightPoint(currentCenterPosition, leftIntersectPointOrBottom, ref distance);
            }

            if (leftIntersectPointOrBottom.Y > rightIntersectPointOrTop.Y)
            {
                leftIntersectPointOrBottom = drawingBounds.FindNearestBottomPoint(currentCenterPosition, leftIntersectPointOrBottom, ref distance);
            }

            if (leftIntersectPointOrBottom.X < rightIntersectPointOrTop.X)
            {
                leftIntersectPointOrBottom = drawingBounds.FindNearestLeftPoint(currentCenterPosition, leftIntersectPointOrBottom, ref distance);
            }

            length = Math.Max(DrawingControlUtility.LineLength(currentCenterPosition, leftIntersectPointOrBottom), 7.5);
            rightIntersectPointOrTop = DrawingControlUtility.GetSecondPointOfLineByLengthAndSlope(currentCenterPosition, rightIntersectPointOrTop, length);

            // The angle between the two half-lines is rounded to whole degrees, and any result
            // other than 180 leaves both ends unchanged.
            var angle = Math.Round(DrawingControlUtility.GetAngleBetweenLines(currentCenterPosition, leftIntersectPointOrBottom, currentCenterPosition, rightIntersectPointOrTop));
            if (angle != 180)
            {
                return;
            }

            // The handled end takes the cursor-side point and the other end takes its counterpart
            // across the center.
            handledPoint = rightIntersectPointOrTop;
            otherPoint = leftIntersectPointOrBottom;
        }
    }
}
