/*
 * Edge or corner that a position is clamped to; None (0) means no clamping.
 */
namespace Connecter.Components.Feedback
{
    public enum ClampEdge
    {
        None = 0,
        Left = 1,
        Top = 2,
        Right = 3,
        Bottom = 4,
        TopLeft = 5,
        TopRight = 6,
        BottomLeft = 7,
        BottomRight = 8
    }
}
