/*
 * Records the horizontal and vertical direction of a drag as a pair of enum values that is set
 * once at construction. The pair is built either directly or from start and end points, and can be
 * formatted for display.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.DragDrop {
    public class DragDirections {
        /// <summary>
        /// The comparisons are strict, so equal coordinates count as RightToLeft or BottomToTop. With
        /// WPF's downward Y, start (5,5) and end (5,8) gives RightToLeft, TopToBottom.
        /// </summary>
        public static DragDirections Create(Point dragStartPosition, Point dragEndPosition) {
            return new DragDirections(
                dragStartPosition.X < dragEndPosition.X ? DragDirectionInXAxis.LeftToRight : DragDirectionInXAxis.RightToLeft,
                dragStartPosition.Y < dragEndPosition.Y ? DragDirectionInYAxis.TopToBottom : DragDirectionInYAxis.BottomToTop);
        }

        public DragDirectionInXAxis XAxis { get; private set; }
        public DragDirectionInYAxis YAxis { get; private set; }

        public DragDirections(DragDirectionInXAxis xAxis, DragDirectionInYAxis yAxis) {
            this.XAxis = xAxis;
            this.YAxis = yAxis;
        }

        public override string ToString() {
            // Enum.GetName returns null for a value that is not a defined member, and
            // string.Format renders that null as empty text.
            return string.Format("XAxis: {0}, YAxis {1}", System.Enum.GetName(typeof(DragDirectionInXAxis), this.XAxis), System.Enum.GetName(typeof(DragDirectionInYAxis), this.YAxis));
        }
    }
}
