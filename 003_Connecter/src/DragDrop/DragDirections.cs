using System.CodeDom.Compiler;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.DragDrop {
    public class DragDirections {
        /// <summary>
        /// The comparisons are strict, so equal coordinates count as Right2Left or Down2Up. With
        /// WPF's downward Y, start (5,5) and end (5,8) gives Right2Left, Up2Down.
        /// </summary>
        public static DragDirections Create(Point dragStartPosition, Point dragEndPosition) {
            return new DragDirections(
                dragStartPosition.X < dragEndPosition.X ? DragDirectionInXAxis.Left2Right : DragDirectionInXAxis.Right2Left,
                dragStartPosition.Y < dragEndPosition.Y ? DragDirectionInYAxis.Up2Down : DragDirectionInYAxis.Down2Up);
        }

        public DragDirectionInXAxis XAxis { get; private set; }
        public DragDirectionInYAxis YAxis { get; private set; }

        public DragDirections(DragDirectionInXAxis xAxis, DragDirectionInYAxis yAxis) {
            this.XAxis = xAxis;
            this.YAxis = yAxis;
        }

        public override string ToString() {
            // Enum.GetName returns null for an undefined value, which formats as empty text.
            return string.Format("XAxis: {0}, YAxis {1}", System.Enum.GetName(typeof(DragDirectionInXAxis), this.XAxis), System.Enum.GetName(typeof(DragDirectionInYAxis), this.YAxis));
        }
    }
}
