/*
 * Draws a line markup with an open arrow head at its end point: the shaft uses the inherited
 * colour and drawing width, and two round-capped strokes fan back from EndPoint. Geometry, hit
 * testing, moving, resizing and undo all come from LineMarkup, and only Type and drawing differ
 * here.
 */
using System.Windows;
using System.Windows.Media;

namespace Connecter.Components.Feedback
{
    public class ArrowMarkup : LineMarkup
    {
        private const int ARROW_HEAD_LENGTH = 15;
        private const int ARROW_HEAD_WIDTH = 15;

        public override MarkupType Type
        {
            get
            {
                return MarkupType.Arrow;
            }
        }

        public ArrowMarkup(int lineWidth, Color lineColor, Point startPoint, Point endPoint)
            : base(lineWidth, lineColor, startPoint, endPoint)
        {
        }

        public override void Draw(DrawingContext drawingContext, double zoom)
        {
            // The width and brush are computed once and shared by the shaft and both barbs, so all
            // three strokes match.
            var lineWidth = GetLineWidthForDrawing();
            var lineColor = new SolidColorBrush(LineColor);
            DrawArrowLine(drawingContext, lineColor, lineWidth);
            DrawArrowHead(drawingContext, lineColor, lineWidth);
        }

        private void DrawArrowLine(DrawingContext drawingContext, SolidColorBrush lineColor, int lineWidth)
        {
            var methodLinesPen = new Pen(lineColor, lineWidth);
            drawingContext.DrawLine(methodLinesPen, StartPoint, EndPoint);
        }

        private void DrawArrowHead(DrawingContext drawingContext, SolidColorBrush lineColor, int lineWidth)
        {
            // A unit vector from the tip back toward the start is scaled to the head length, and
            // its perpendicular gives the sideways direction. For Start (0,0) and End (100,0), the
            // back vector is (-15,0) and the side vector is (0,1), so the barbs run from (100,0)
            // to (85,15) and to (85,-15).
            var vector = StartPoint - EndPoint;
            vector.Normalize();
            var highVector = vector * ARROW_HEAD_LENGTH;
            var lineOfArrowDirection = new Vector(highVector.Y, highVector.X * -1);
            lineOfArrowDirection.Normalize();

            var arrowHeadRightLine = Point.Add(EndPoint, highVector);
            arrowHeadRightLine = Point.Add(arrowHeadRightLine, lineOfArrowDirection * ARROW_HEAD_WIDTH);

            var arrowHeadLeftPoint = Point.Add(EndPoint, highVector);
            arrowHeadLeftPoint = Point.Add(arrowHeadLeftPoint, lineOfArrowDirection * ARROW_HEAD_WIDTH * -1);

            var pen = new Pen(lineColor, lineWidth)
                      {
                          EndLineCap = PenLineCap.Round,
                          StartLineCap = PenLineCap.Round
                      };

            drawingContext.DrawLine(pen, EndPoint, arrowHeadRightLine);
            drawingContext.DrawLine(pen, EndPoint, arrowHeadLeftPoint);
        }
    }
}
