/*
 * Represents one small square resize handle centred on a point in markup coordinates. It is drawn
 * and hit-tested at a size that stays fixed on screen because the size is divided by the zoom
 * factor. The hit area is three times the drawn size, so the handle is easier to grab than it
 * looks.
 */
using System.Windows;
using System.Windows.Media;

namespace Connecter.Components.Feedback
{
    public class DragHandle
    {
        private const int HitTestingSizeIncreaseCoefficient = 3;

        private readonly Brush mBrush = StringUtil.ToSolidColorBrush("#4B4B4B");
        private readonly Pen mPen = new Pen
        {
            Thickness = 0,
            Brush = Brushes.Transparent,
            DashStyle = DashStyles.Solid
        };
        private readonly int mDragHandleSize = 4;

        public DragHandleAnchor Anchor { get; protected set; }

        public Point Position { get; set; }

        public TranslateTransform Translation => new TranslateTransform(Position.X, Position.Y);

        public bool Visible { get; set; }

        public DragHandle(DragHandleAnchor anchor)
        {
            Visible = true;
            Anchor = anchor;
        }

        public bool Contains(Point point, double zoom)
        {
            return GetBounds(zoom, mDragHandleSize * HitTestingSizeIncreaseCoefficient).Contains(point);
        }

        public void Draw(DrawingContext drawingContext, double zoom)
        {
            // The pen is transparent, so this only keeps its width at one screen pixel. The pen
            // belongs to this handle and is changed on each Draw.
            mPen.Thickness = 1 / zoom;
            Rect bounds = GetBounds(zoom, mDragHandleSize);
            drawingContext.DrawRectangle(mBrush, mPen, bounds);
        }

        private Rect GetBounds(double zoom, int size)
        {
            // With size 4 and zoom 2 the rect is 2 units square and sits 1 unit up and left of
            // Position. Zoom must be nonzero.
            double sizeX = size / zoom;
            double sizeY = size / zoom;
            Point translatedPoint = Translation.Transform(new Point(- sizeX / 2, - sizeY / 2));
            return new Rect(translatedPoint.X, translatedPoint.Y, sizeX, sizeY);
        }
    }
}
