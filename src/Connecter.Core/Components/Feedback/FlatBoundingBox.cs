/*
 * Tracks the two endpoints of a line or arrow markup and places a Start handle and an End handle
 * on them. The constructor and every Draw reread the endpoints from the markup, and Contains and
 * hit testing use the values from the last read. The handle collection has only two handles, so
 * HitTest checks the handles themselves and skips the side hot zones.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Connecter.Components.Feedback
{
    public class FlatBoundingBox : IResizer
    {
        private readonly Pen mBoundingBoxPen = new Pen
        {
            Thickness = 2,
            Brush = StringUtil.ToSolidColorBrush("#1a73e8"),
            DashStyle = DashStyles.Dot
        };

        /// <summary>
        /// These stay at (0,0) until a line or arrow markup is read; any other markup type leaves
        /// them there.
        /// </summary>
        private Point mStartPoint;
        private Point mEndPoint;

        public VisualMarkup Markup { get; private set; }

        public DragHandleCollection DragHandles { get; private set; }

        public FlatBoundingBox(VisualMarkup markup)
        {
            Markup = markup;

            var dragHandleAnchors = new List<DragHandleAnchor>
            {
                DragHandleAnchor.Start,
                DragHandleAnchor.End
            };

            DragHandles = new DragHandleCollection(dragHandleAnchors);

            CreateBoundingBox();
        }

        public void Draw(DrawingContext drawingContext, double zoom)
        {
            CreateBoundingBox();
            DrawBoundingBox(drawingContext, zoom);
        }

        public DragHandleAnchor HitTestDragHandle(Point point, double zoom)
        {
            return DragHandles.HitTest(point, zoom, Markup.GetCurrentLineWidth());
        }

        public bool Contains(Point point)
        {
            // The band width of 10 is fixed, independent of both zoom and the markup's line width.
            return DrawingControlUtility.IsPointContainedInLine(mStartPoint, mEndPoint, 10, point);
        }

        private void CreateBoundingBox()
        {
            // Each case casts Markup to its class, which throws InvalidCastException if Type and
            // the class disagree.
            switch (Markup.Type)
            {
                case MarkupType.Line:
                    CreateLineBoundingBox();
                    break;

                case MarkupType.Arrow:
                    CreateArrowBoundingBox();
                    break;
            }
        }

        private void CreateLineBoundingBox()
        {
            var lineMarkup = (LineMarkup) Markup;
            mStartPoint = lineMarkup.StartPoint;
            mEndPoint = lineMarkup.EndPoint;
            PositionDragHandles();
        }

        private void CreateArrowBoundingBox()
        {
            var arrowMarkup = (ArrowMarkup)Markup;
            mStartPoint = arrowMarkup.StartPoint;
            mEndPoint = arrowMarkup.EndPoint;
            PositionDragHandles();
        }

        private void PositionDragHandles()
        {
            DragHandles[DragHandleAnchor.Start].Position = mStartPoint;
            DragHandles[DragHandleAnchor.End].Position = mEndPoint;
        }

        private void DrawBoundingBox(DrawingContext drawingContext, double zoom)
        {
            foreach (DragHandle dragHandle in DragHandles)
            {
                dragHandle.Draw(drawingContext, zoom);
            }
        }
    }
}
