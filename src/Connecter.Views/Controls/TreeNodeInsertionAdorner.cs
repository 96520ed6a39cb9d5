using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Connecter.ViewModels;

namespace Connecter.Controls
{
    /// <summary>
    /// Shows where a dragged node would go in a tree: a line above the node (Before), below it
    /// (After), or a frame around its header (into the node). It adds itself to the given
    /// adorner layer and leaves it on <see cref="Detach"/>.
    /// </summary>
    public class TreeNodeInsertionAdorner : Adorner
    {
        private static readonly Pen LinePen;

        private readonly AdornerLayer mAdornerLayer;
        private InsertionPosition mInsertPosition;

        static TreeNodeInsertionAdorner()
        {
            LinePen = new Pen(new SolidColorBrush(Color.FromRgb(0x33, 0x99, 0xFF)), 2);
            LinePen.Freeze();
        }

        public TreeNodeInsertionAdorner(InsertionPosition insertPosition, TreeViewItem adornedElement, AdornerLayer adornerLayer)
            : base(adornedElement)
        {
            mInsertPosition = insertPosition;
            mAdornerLayer = adornerLayer;
            IsHitTestVisible = false;

            mAdornerLayer.Add(this);
        }

        public InsertionPosition InsertPosition
        {
            get { return mInsertPosition; }
            set
            {
                if (mInsertPosition == value)
                {
                    return;
                }
                mInsertPosition = value;
                InvalidateVisual();
            }
        }

        public void Detach()
        {
            mAdornerLayer.Remove(this);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var item = (TreeViewItem)AdornedElement;
            // The header is the item's own row; ActualHeight would include its expanded children.
            var header = item.Template != null ? item.Template.FindName("PART_Header", item) as FrameworkElement : null;
            double width = item.ActualWidth;
            double height = header != null ? header.ActualHeight : item.ActualHeight;

            switch (mInsertPosition)
            {
                case InsertionPosition.Before:
                    drawingContext.DrawLine(LinePen, new Point(0, 0), new Point(width, 0));
                    break;

                case InsertionPosition.After:
                    drawingContext.DrawLine(LinePen, new Point(0, height), new Point(width, height));
                    break;

                default:
                    drawingContext.DrawRectangle(null, LinePen, new Rect(0, 0, width, height));
                    break;
            }
        }
    }
}
