/*
 * Which drag handle is in use: eight box positions plus Start and End. None (0) is the default.
 */
namespace Connecter.Components.Feedback
{
    public enum DragHandleAnchor
    {
        None = 0,
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        MiddleLeft = 4,
        MiddleRight = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
        Start = 9,
        End = 10
    }
}
