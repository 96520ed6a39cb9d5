/*
 * Names a mouse position by corner. None is 0, so it is the default value.
 */
namespace Connecter
{
    public enum RelativeMousePosition
    {
        None,
        TopLeft,
        TopRight, 
        BottomLeft, 
        BottomRight
    }
}
