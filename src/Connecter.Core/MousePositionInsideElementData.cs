/*
 * Describes where the mouse sits inside an element as a center-proximity flag plus a
 * RelativeMousePosition value. The four side properties are derived from that value through the
 * extension methods below. For example, TopLeft makes Top and Left true and Bottom and Right
 * false, while a value other than the four corners makes all four false.
 */
using System.CodeDom.Compiler;
using System.ComponentModel.Composition;
using System.Windows;

namespace Connecter {
    public class MousePositionInsideElementData {
        /// <summary>
        /// Stored separately from RelativeMousePosition, so it can be true alongside any corner.
        /// </summary>
        public bool IsCloseToCenter { get; private set; }
        /// <summary>
        /// Recomputed from RelativeMousePosition on each read, so it always agrees with that value.
        /// </summary>
        public bool IsMousePositionCloserToTop { get { return this.RelativeMousePosition.IsMousePositionCloserToTop(); } }
        public bool IsMousePositionCloserToBottom { get { return this.RelativeMousePosition.IsMousePositionCloserToBottom(); } }
        public bool IsMousePositionCloserToLeft { get { return this.RelativeMousePosition.IsMousePositionCloserToLeft(); } }
        public bool IsMousePositionCloserToRight { get { return this.RelativeMousePosition.IsMousePositionCloserToRight(); } }

        public RelativeMousePosition RelativeMousePosition { get; private set; }

        public MousePositionInsideElementData(bool isCloseToCenter, RelativeMousePosition relativeMousePosition) {
            this.IsCloseToCenter = isCloseToCenter;
            this.RelativeMousePosition = relativeMousePosition;
        }

        public override string ToString() {
            return string.Format("RelativePosition: {0}, IsCloseToCenter {1}", System.Enum.GetName(typeof(RelativeMousePosition), this.RelativeMousePosition), this.IsCloseToCenter);
        }
    }

    public static class RelativeMousePositionExtensions {
        public static bool IsMousePositionCloserToTop(this RelativeMousePosition relativeMousePosition) {
            // Each corner appears in exactly one test of the top/bottom pair and one of the
            // left/right pair, so the paired tests never both return true.
            return relativeMousePosition == RelativeMousePosition.TopLeft || relativeMousePosition == RelativeMousePosition.TopRight;
        }

        public static bool IsMousePositionCloserToBottom(this RelativeMousePosition relativeMousePosition) {
            return relativeMousePosition == RelativeMousePosition.BottomLeft || relativeMousePosition == RelativeMousePosition.BottomRight;
        }

        public static bool IsMousePositionCloserToLeft(this RelativeMousePosition relativeMousePosition) {
            return relativeMousePosition == RelativeMousePosition.TopLeft || relativeMousePosition == RelativeMousePosition.BottomLeft;
        }

        public static bool IsMousePositionCloserToRight(this RelativeMousePosition relativeMousePosition) {
            return relativeMousePosition == RelativeMousePosition.TopRight || relativeMousePosition == RelativeMousePosition.BottomRight;
        }
    }
}
