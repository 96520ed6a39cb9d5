/*
 * Bundles a drop target, the drag directions and the mouse position inside the target into one
 * record set at construction.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter.DragDrop {
    public class DropTargetData {
        public object DropTarget { get; private set; }
        public DragDirections DragDirections { get; private set; }
        public MousePositionInsideElementData MousePosition { get; private set; }

        public DropTargetData(object dropTarget, DragDirections dragDirections, MousePositionInsideElementData mousePosition) {
            this.DropTarget = dropTarget;
            this.MousePosition = mousePosition;
            this.DragDirections = dragDirections;
        }

        /// <summary>
        /// Uses as, so a target of another type yields null instead of throwing.
        /// </summary>
        public T DropTargetAs<T>() where T : class {
            return DropTarget as T;
        }

        public override string ToString() {
            // ToString is called directly on DropTarget and MousePosition, so a null in either
            // throws here.
            return string.Format("DropTarget: {0}, MousePosition: {1}", this.DropTarget.ToString(), this.MousePosition.ToString());
        }
    }
}
