/*
 * Converts pixel coordinates within a viewport of a given size into the -1 to 1 range, flipping y
 * so that row 0 maps to 1.
 */
using OpenTK;
using System.Drawing;

namespace Connecter.Model
{
  class Viewport
  {
    public float Width => Size.Width;

    public float Height => Size.Height;

    public Size Size { get; private set; }

    public float AspectRatio => this.Width / this.Height;
    private readonly float mScaleX;
    private readonly float mScaleY;

    public Viewport(Size size)
    {
      this.Size = size;
      // With a width of 101 the scale is 1/50, so x values of 0, 50 and 100 map to -1, 0 and 1. Y
      // is scaled the same way and then inverted.
      this.mScaleX = 1.0f / ((this.Size.Width - 1.0f) * 0.5f);
      this.mScaleY = 1.0f / ((this.Size.Height - 1.0f) * 0.5f);
    }

    /// <summary>
    /// The int cast truncates the float sizes, so a width of 640.9 becomes 640.
    /// </summary>
    public Viewport(float width, float height)
      : this(new Size((int)width, (int)height))
    {
    }

    public Vector2 GetNormalizedPosition(double x, double y)
    {
      var vector = new Vector2((float)x, (float)y);
      vector[0] = vector[0] * this.mScaleX - 1f;
      vector[1] = 1.0f  - vector[1] * this.mScaleY;

      return vector;
    }
  }
}
