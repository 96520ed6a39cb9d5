/*
 * Describes a popup's placement target, its open, hover and close-behavior flags, and two ways to
 * close it; Close returns a bool, ForceClose returns nothing.
 */
using System.Windows;

namespace Connecter.Controls
{
  interface IPopup
  {
    UIElement PlacementTarget
    {
      get;
    }

    bool IsOpen
    {
      get;
    }

    bool IsMouseOver
    {
      get;
    }

    bool PropagateMouseEventsOnClose
    {
      get;
    }

    bool CloseWithEscape
    {
      get;
    }

    bool Close();

    void ForceClose();
  }
}
