/*
 * Draws one divider line across the control at a fraction of its size given by Position, and lets
 * the user drag it with the left mouse button. Horizontal orientation puts a vertical line at
 * Position times ActualWidth and drags along X. Vertical puts a horizontal line at Position times
 * ActualHeight and drags along Y. The control's own mouse handlers start, advance and stop a drag
 * through the shared mIsMoveMode and mStartMovePosition fields. Handlers hooked on the parent
 * window between Loaded and Unloaded finish the drag once the pointer has left the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Connecter.Controls
{
    public class ImageTransitionSliderControl : Control
    {
        public static readonly DependencyProperty LineWidthProperty =
            DependencyProperty.Register("LineWidth", typeof(int), typeof(ImageTransitionSliderControl), new PropertyMetadata(1, OnLineWidthChanged));

        public int LineWidth
        {
            get { return (int) GetValue(LineWidthProperty); }
            set { SetValue(LineWidthProperty, value); }
        }
        
        private static void OnLineWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ImageTransitionSliderControl)d;
            control.InvalidateVisual();
        }

        public static readonly DependencyProperty LineColorProperty =
            DependencyProperty.Register("LineColor", typeof(Color), typeof(ImageTransitionSliderControl), new PropertyMetadata(Colors.Black, OnLineColorChanged));

        public Color LineColor
        {
            get { return (Color)GetValue(LineColorProperty); }
            set { SetValue(LineColorProperty, value); }
        }

        private static void OnLineColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ImageTransitionSliderControl)d;
            control.InvalidateVisual();
        }

        /// <summary>
        /// Defaults to Horizontal, which here means a vertical line that moves left and right; the
        /// default opacity mask points already match that case, because the changed callback runs
        /// only when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
          DependencyProperty.Register("Orientation", typeof(LineOrientation), typeof(ImageTransitionSliderControl), new PropertyMetadata(LineOrientation.Horizontal, OnOrientationChanged));

        public LineOrientation Orientation
        {
            get { return (LineOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        private static void OnOrientationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ImageTransitionSliderControl)d;
            control.OnOrientationChanged((LineOrientation)e.NewValue);
        }

        /// <summary>
        /// Lays the opacity mask axis along the direction of travel: left to right through the
        /// middle for Horizontal, top to bottom for Vertical; any other value keeps the current
        /// points but still redraws.
        /// </summary>
        private void OnOrientationChanged(LineOrientation newValue)
        {
            switch (newValue)
            {
                case LineOrientation.Horizontal:
                    OpacityMaskStartPoint = new Point(0, 0.5);
                    OpacityMaskEndPoint = new Point(1, 0.5);
                    break;
                case LineOrientation.Vertical:
                    OpacityMaskStartPoint = new Point(0.5, 0);
                    OpacityMaskEndPoint = new Point(0.5, 1);
                    break;
            }
            InvalidateVisual();
        }

        /// <summary>
        /// Relative line position, from 0 (left or top edge) to 1 (right or bottom edge), starting
        /// at 1; CoerceValue keeps every assigned value inside that range.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(double), typeof(ImageTransitionSliderControl), new PropertyMetadata(1.0, OnPositionChanged, CoerceValue));

        public double Position
        {
            get { return (double)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
        
        /// <summary>
        /// Clamps to [0, 1], so Move can add raw deltas without range checks: 0.95 plus 0.1 is
        /// stored as 1.0, and -0.2 is stored as 0.0.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var position = (double) baseValue;
            if (position < 0)
            {
                return 0.0;
            }
            if (position > 1)
            {
                return 1.0;
            }
            return position;
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ImageTransitionSliderControl)d;
            control.InvalidateVisual();
        }

        /// <summary>
        /// These two points are written by OnOrientationChanged but not read by the rendering in
        /// this class.
        /// </summary>
        public static readonly DependencyProperty OpacityMaskStartPointProperty =
          DependencyProperty.Register("OpacityMaskStartPoint", typeof(Point), typeof(ImageTransitionSliderControl), new PropertyMetadata(new Point(0.0, 0.5)));

        public Point OpacityMaskStartPoint
        {
            get { return (Point)GetValue(OpacityMaskStartPointProperty); }
            set { SetValue(OpacityMaskStartPointProperty, value); }
        }

        public static readonly DependencyProperty OpacityMaskEndPointProperty =
           DependencyProperty.Register("OpacityMaskEndPoint", typeof(Point), typeof(ImageTransitionSliderControl), new PropertyMetadata(new Point(1.0, 0.5)));

        public Point OpacityMaskEndPoint
        {
            get { return (Point)GetValue(OpacityMaskEndPointProperty); }
            set { SetValue(OpacityMaskEndPointProperty, value); }
        }

        /// <summary>
        /// Half-width, in device-independent units, of the band around the line that counts as
        /// hovering it; both bounds are exclusive.
        /// </summary>
        private const int TOLERANCE = 10;

        /// <summary>
        /// mIsMoveMode is true from a left press on the line until a mouse-up. mStartMovePosition
        /// holds the last pointer point handled in the drag, not the press point, because
        /// OnMouseMove overwrites it after each step.
        /// </summary>
        private bool mIsMoveMode;
        private Point mStartMovePosition;
        private Window mParent;

        public ImageTransitionSliderControl()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Recomputes the end points from the current size and Position on each render. For
        /// example, Horizontal with ActualWidth 400, ActualHeight 300 and Position 0.25 draws from
        /// (100, 0) to (100, 300).
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var start = new Point();
            var end = new Point();
            if (Orientation == LineOrientation.Horizontal)
            {
                var xPosition = GetCurrentXPosition();
                start = new Point(xPosition, 0);
                end = new Point(xPosition, ActualHeight);
            }
            else
            {
                var yPosition = GetCurrentYPosition();
                start = new Point(0, yPosition);
                end = new Point(ActualWidth, yPosition);
            }
            drawingContext.DrawLine(new Pen(new SolidColorBrush(LineColor), LineWidth), start, end);
        }

        /// <summary>
        /// A press starts a drag only when it lands within TOLERANCE of the line, and only then is
        /// the event marked handled.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            var point = e.GetPosition(this);
            if (IsLineHovered(point))
            {
                StartMove(point);
                e.Handled = true;
            }           
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var point = e.GetPosition(this);
            // While no button is held, the cursor shows whether a press here would grab the line;
            // during a drag it stays as StartMove set it.
            if (e.LeftButton == MouseButtonState.Released)
            {
                if (IsLineHovered(point))
                {
                    if (Orientation == LineOrientation.Horizontal)
                    {
                        Cursor = Cursors.SizeWE;
                    }
                    else
                    {
                        Cursor = Cursors.SizeNS;
                    }
                }
                else
                {
                    Cursor = Cursors.Arrow;
                }
            }

            if (!mIsMoveMode)
            {
                return;
            }
            // Move measures from mStartMovePosition, so resetting it afterwards makes each step
            // add only the distance since the previous move, not the total since the press.
            Move(point);

            mStartMovePosition = point;
        }

        /// <summary>
        /// A release of any button over the control ends the drag; releases outside it are caught
        /// by the parent window handler.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            StopMove();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Preview handlers on the window still receive pointer events after the pointer leaves
            // this control's bounds, which the control's own handlers do not.
            mParent = FrameworkElementExtensions.FindParentWindow(this);
            mParent.PreviewMouseMove += OnParentWindowPreviewMouseMoveEventHandler;
            mParent.PreviewMouseLeftButtonUp += OnParentWindowPreviewMouseLeftButtonUpEventHandler;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            mParent.PreviewMouseMove -= OnParentWindowPreviewMouseMoveEventHandler;
            mParent.PreviewMouseLeftButtonUp -= OnParentWindowPreviewMouseLeftButtonUpEventHandler;
        }

        private void StartMove(Point point)
        {
            mIsMoveMode = true;
            mStartMovePosition = point;
            if (Orientation == LineOrientation.Horizontal)
            {
                Cursor = Cursors.SizeWE;
            }
            else
            {
                Cursor = Cursors.SizeNS;
            }
        }

        /// <summary>
        /// Turns pointer travel along the drag axis into a fraction of the control size and adds it
        /// to Position. For example, ActualWidth 400, last X 100 and new X 120 give 20 / 400 =
        /// 0.05, so Position 0.25 becomes 0.30. Coercion stops Position at 0 or 1 while the pointer
        /// keeps going.
        /// </summary>
        private void Move(Point point)
        {
            double difference;
            if (Orientation == LineOrientation.Horizontal)
            {
                difference = (point.X - mStartMovePosition.X) / ActualWidth;
            }
            else
            {
                difference = (point.Y - mStartMovePosition.Y) / ActualHeight;
            }

            Position += difference;

            InvalidateVisual();
        }

        private void StopMove()
        {
            mIsMoveMode = false;
            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Only the coordinate along the drag axis is tested, so any point along the line's length
        /// counts. For example, width 400 and Position 0.25 put the line at x 100, and any X
        /// strictly between 90 and 110 hovers it.
        /// </summary>
        private bool IsLineHovered(Point point)
        {
            if (Orientation == LineOrientation.Horizontal)
            {
                var xPosition = GetCurrentXPosition();
                return point.X > xPosition - TOLERANCE && point.X < xPosition + TOLERANCE;
            }
            var yPosition = GetCurrentYPosition();
            return point.Y > yPosition - TOLERANCE && point.Y < yPosition + TOLERANCE;
        }

        private double GetCurrentXPosition()
        {
            return Position * ActualWidth;
        }

        private double GetCurrentYPosition()
        {
            return Position * ActualHeight;
        }

        /// <summary>
        /// Covers a drag whose pointer left the control before Move caught up. Past the start edge
        /// on the drag axis, Position snaps to 0; past the end edge, it snaps to 1. A Position
        /// already at an edge is left alone, and leaving across the other axis changes nothing.
        /// </summary>
        private void ClampSliderToEdgeIfNecessary(Point point)
        {
            if (Position == 0 || Position == 1)
            {
                return;
            }

            if (Orientation == LineOrientation.Horizontal)
            {
                if (point.X < 0)
                {
                    Position = 0;
                    return;
                }
                if (point.X > ActualWidth)
                {
                    Position = 1;
                }
            }
            else
            {
                if (point.Y < 0)
                {
                    Position = 0;
                    return;
                }
                if (point.Y > ActualHeight)
                {
                    Position = 1;
                }
            }
        }

        /// <summary>
        /// Acts only while dragging with the pointer outside the control, where the control's own
        /// OnMouseMove no longer runs.
        /// </summary>
        private void OnParentWindowPreviewMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            if (!IsMouseOver && mIsMoveMode)
            {
                var point = e.GetPosition(this);
                ClampSliderToEdgeIfNecessary(point);
            }
        }

        /// <summary>
        /// Ends a drag when the left button is released outside the control, where OnMouseUp would
        /// not fire.
        /// </summary>
        private void OnParentWindowPreviewMouseLeftButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (!IsMouseOver && mIsMoveMode)
            {
                StopMove();
            }
        }
    }
}
