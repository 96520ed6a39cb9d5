using System.Windows;
using System.Windows.Controls.Primitives;

namespace Connecter.Views {
    /// <summary>
    /// Stays open until Close is called. It is placed 10 units right of and below the mouse point
    /// at opening time.
    /// </summary>
    internal class ToolTipPopup : Popup {
        private const int Offset = 10;

        public static ToolTipPopup Open(UIElement placementTarget, string text) {
            return new ToolTipPopup(placementTarget, text) { IsOpen = true };
        }

        public ToolTipPopup(UIElement placementTarget, string text) {
            StaysOpen = true;
            PlacementTarget = placementTarget;
            AllowsTransparency = true;
            Placement = PlacementMode.MousePoint;
            VerticalOffset = Offset;
            HorizontalOffset = Offset;
            Child = new ToolTipPopupView {
                Text = text
            };
        }

        public void Close() {
            IsOpen = false;
        }
    }
}
