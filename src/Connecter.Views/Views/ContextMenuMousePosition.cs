/*
 * Enumerates four corner positions, numbered zero to three from top-left to bottom-right.
 */
namespace Connecter.Views
{
  public enum ContextMenuMousePosition
  {
    TopLeft = 0,
    TopRight = 1,
    BottomLeft = 2,
    BottomRight = 3
  }
}
