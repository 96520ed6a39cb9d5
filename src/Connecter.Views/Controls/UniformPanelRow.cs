/*
 * Collects up to a column count of elements and arranges them side by side in equal-width cells at
 * the row's height; it is then cleared and reused.
 */
using System.Collections.Generic;
using System.Windows;

namespace Connecter.Controls
{
    class UniformPanelRow
    {
        public Size Size { get; private set; }

        public bool IsFull
        {
            get { return mElements.Count == mColumnsCount; }
        }

        public double ElementWidth
        {
            // For example, 900 wide with 3 columns gives 300. UniformPanel only creates rows with
            // a positive column count.
            get
            { 
                return Size.Width / mColumnsCount; 
            }
        }

        private readonly int mColumnsCount;
        private readonly List<FrameworkElement> mElements;

        public UniformPanelRow(Size size, int columnsCount)
        {
            Size = size;
            mColumnsCount = columnsCount;
            mElements = new List<FrameworkElement>(mColumnsCount);
        }
        
        public void Add(FrameworkElement element)
        {
            mElements.Add(element);
        }

        public void Arrange(double offsetY)
        {
            // Cells start at x = 0, 300, 600 for that width. A partial row leaves its right-hand
            // cells empty.
            double actualOffsetX = 0;
            foreach (var element in mElements)
            {
                var rect = new Rect(new Point(actualOffsetX, offsetY), new Size(ElementWidth, Size.Height));
                element.Arrange(rect);
                actualOffsetX += ElementWidth;
            }
        }

        public void Clear()
        {
            mElements.Clear();
        }
    }
}
