using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Connecter.Controls
{
    /// <summary>
    /// Draws the rubber band of a rubber-band selection over the adorned element while it is
    /// enabled.
    /// </summary>
    public class SelectionAdorner : Adorner
    {
        private static readonly Brush BandFill;
        private static readonly Pen BandPen;

        private Rect mSelectionArea;
        private bool mIsEnabled;

        static SelectionAdorner()
        {
            BandFill = new SolidColorBrush(Color.FromArgb(0x40, 0x33, 0x99, 0xFF));
            BandFill.Freeze();
            BandPen = new Pen(new SolidColorBrush(Color.FromRgb(0x33, 0x99, 0xFF)), 1);
            BandPen.Freeze();
        }

        public SelectionAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // The band never takes the mouse from the element below it.
            IsHitTestVisible = false;
        }

        /// <summary>
        /// The band is drawn only while this is true.
        /// </summary>
        public new bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                mIsEnabled = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The band's rectangle, in the adorned element's space.
        /// </summary>
        public Rect SelectionArea
        {
            get { return mSelectionArea; }
            set
            {
                mSelectionArea = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Empties the band, so a new selection does not show the last one's rectangle.
        /// </summary>
        public void Reset()
        {
            SelectionArea = Rect.Empty;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (mIsEnabled && !mSelectionArea.IsEmpty)
            {
                drawingContext.DrawRectangle(BandFill, BandPen, mSelectionArea);
            }
        }
    }
}
