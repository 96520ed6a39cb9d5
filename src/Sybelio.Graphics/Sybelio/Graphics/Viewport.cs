using System.Drawing;
using OpenTK;

namespace Sybelio.Graphics
{
    /// <summary>
    /// The pixel size of a rendering surface.
    /// </summary>
    public class Viewport
    {
        public Size Size { get; private set; }

        public int Width { get { return Size.Width; } }

        public int Height { get { return Size.Height; } }

        public float AspectRatio { get { return (float)Size.Width / Size.Height; } }

        public Viewport(Size size)
        {
            Size = size;
        }

        public Viewport(int width, int height) : this(new Size(width, height))
        {
        }

        /// <summary>
        /// A pixel position as a fraction of the viewport size: (0,0) top left, (1,1) bottom right.
        /// </summary>
        public Vector2 GetNormalizedPosition(double x, double y)
        {
            return new Vector2((float)(x / Size.Width), (float)(y / Size.Height));
        }
    }
}
