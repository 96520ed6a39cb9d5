/*
 * Enumerates bounding-box interaction modes: none (zero), move and resize.
 */
using System.Windows;
using System.Windows.Controls;
using sybelio.Presentation.WPF;

namespace Connecter.Controls
{
  public enum BoundingBoxModes
  {
    None = 0,
    Move = 1,
    Resize = 2,
  }
}
