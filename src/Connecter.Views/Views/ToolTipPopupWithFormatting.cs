using System.Windows;
using System.Windows.Controls.Primitives;

namespace Connecter.Views {
    /// <summary>
    /// Tooltip that stays open until Close is called. Its position is taken from the mouse point at
    /// the moment it opens.
    /// </summary>
    class ToolTipPopupWithFormatting : Popup {
        /// <summary>
        /// Applied to both axes, so the popup's corner sits 10 units right of and below the
        /// pointer.
        /// </summary>
        private const int Offset = 10;

        public static ToolTipPopupWithFormatting Open(UIElement placementTarget, string text) {
            return new ToolTipPopupWithFormatting(placementTarget, text) { IsOpen = true };
        }

        public ToolTipPopupWithFormatting(UIElement placementTarget, string text) {
            StaysOpen = true;
            PlacementTarget = placementTarget;
            AllowsTransparency = true;
            Placement = PlacementMode.MousePoint;
            VerticalOffset = Offset;
            HorizontalOffset = Offset;
            Child = new ToolTipPopupWithFormattingView {
                Text = text
            };
        }

        public void Close() {
            IsOpen = false;
        }
    }
}
