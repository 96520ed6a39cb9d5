/*
 * Surrounds a round or square marker with a dotted rectangle whose size stays constant on screen.
 * The marker's radius or side is treated as screen units and divided by the zoom. Markers get no
 * resize handles: the collection is empty and HitTestDragHandle always answers None. Because the
 * bounds depend on zoom, they are rebuilt on construction and on every Draw, and Contains uses
 * whichever zoom was passed last.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Connecter.Components.Feedback
{
    public class MarkerBoundingBox : IResizer
    {
        private readonly Pen mBoundingBoxPen = new Pen
        {
            Thickness = 2,
            Brush = StringUtil.ToSolidColorBrush("#1a73e8"),
            DashStyle = DashStyles.Dot
        };

        private Rect mBounds;

        public VisualMarkup Markup { get; private set; }

        public DragHandleCollection DragHandles { get; private set; }

        public MarkerBoundingBox(VisualMarkup markup, double zoom)
        {
            Markup = markup;
            DragHandles = new DragHandleCollection(new List<DragHandleAnchor>());

            CreateBoundingBox(zoom);
        }

        public void Draw(DrawingContext drawingContext, double zoom)
        {
            CreateBoundingBox(zoom);
            DrawBoundingBox(drawingContext);
        }

        public DragHandleAnchor HitTestDragHandle(Point point, double zoom)
        {
            return DragHandleAnchor.None;
        }

        public bool Contains(Point point)
        {
            return mBounds.Contains(point);
        }

        private void CreateBoundingBox(double zoom)
        {
            switch (Markup.Type)
            {
                case MarkupType.RoundMarker:
                    CreateRoundMarkerBoundingBox(zoom);
                    break;

                case MarkupType.SquareMarker:
                    CreateSquareMarkerBoundingBox(zoom);
                    break;
            }
        }

        private void CreateRoundMarkerBoundingBox(double zoom)
        {
            var roundMarkerMarkup = (RoundMarkerMarkup) Markup;
            // Center (100,50) with radius 10 at zoom 2 gives x (200-10)/2 = 95 and width 20/2 =
            // 10. The box is therefore 20 pixels wide on screen at any zoom.
            double x = (roundMarkerMarkup.Center.X * zoom - roundMarkerMarkup.Radius) / zoom;
            double y = (roundMarkerMarkup.Center.Y * zoom - roundMarkerMarkup.Radius) / zoom;
            double width = roundMarkerMarkup.Radius * 2 / zoom;
            double height = roundMarkerMarkup.Radius * 2 / zoom;
            mBounds = new Rect(x, y, width, height);
            // Keeps the dotted outline 2 pixels thick on screen whatever the zoom.
            mBoundingBoxPen.Thickness = 2 / zoom;
        }

        private void CreateSquareMarkerBoundingBox(double zoom)
        {
            var squareMarkerMarkup = (SquareMarkerMarkup) Markup;
            double x = (squareMarkerMarkup.Center.X * zoom - squareMarkerMarkup.Side / 2) / zoom;
            double y = (squareMarkerMarkup.Center.Y  * zoom - squareMarkerMarkup.Side / 2) / zoom;
            double width = squareMarkerMarkup.Side / zoom;
            double height = squareMarkerMarkup.Side / zoom;
            mBounds = new Rect(x, y, width, height);
            mBoundingBoxPen.Thickness = 2 / zoom;
        }

        private void DrawBoundingBox(DrawingContext drawingContext)
        {
            // A null brush draws the outline only, leaving the marker underneath uncovered.
            drawingContext.DrawRectangle(null, mBoundingBoxPen, mBounds);
        }
    }
}
