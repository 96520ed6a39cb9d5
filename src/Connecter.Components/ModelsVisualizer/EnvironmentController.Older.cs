/*
 * Turns the scene environment while the mouse is dragged sideways with Ctrl and the left button
 * held, and reports such moves as handled.
 */
using System;
using System.Windows.Input;
using Sybelio.Graphics;
using OpenTK;
using Viewport = Sybelio.Graphics.Viewport;

namespace Connecter.Components.ModelsVisualizer
{
  internal class EnvironmentController : SceneManipulatorBase
  {
    #region event handling

    protected override bool OnMouseMove(double x, double y)
    {
      bool result = false;

      if (ShouldHandleMouseMove())
      {
        // One viewport width of drag adds 2.5π to the rotation; on an 800-pixel-wide viewport, a
        // 100-pixel move adds about 0.98.
        var factor = (float)(2.5 * Math.PI / SceneContext.Viewport.Size.Width);
        var deltaX = (float)(x - PrevMouseX);

        SceneContext.EnvironmentRotation += deltaX * factor;

        result = true;
      }
      return result;
    }

    private bool ShouldHandleMouseMove()
    {
      return InputState.IsCtrlActive && InputState.HasActiveMouseButton && InputState.ActiveMouseButton == MouseButton.Left;
    }

    #endregion
  }
}
