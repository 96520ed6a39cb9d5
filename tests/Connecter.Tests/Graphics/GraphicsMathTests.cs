using System;
using System.Drawing;
using OpenTK;
using Sybelio.Graphics;
using Sybelio.OpenGL;
using Xunit;

namespace Connecter.Tests.Graphics
{
    public class GraphicsMathTests
    {
        [Fact]
        public void BoundingBoxGivesCentreSizesAndAxes()
        {
            var box = new AxisAlignedBoundingBox(new Vector3(0, 0, 0), new Vector3(2, 4, 6));

            Assert.Equal(new Vector3(1, 2, 3), box.Center);
            Assert.Equal(2f, box.Width);
            Assert.Equal(4f, box.Height);
            Assert.Equal(6f, box.Depth);
            Assert.Equal(new Vector3(0, 4, 6), box.FrontTopLeft);
            Assert.Equal(Vector3.UnitX, box.XAxis);
            Assert.Equal(Vector3.UnitY, box.YAxis);
            Assert.Equal(Vector3.UnitZ, box.ZAxis);

            // Swapped corners still give positive sizes.
            Assert.Equal(2f, new AxisAlignedBoundingBox(new Vector3(2, 0, 0), new Vector3(0, 1, 1)).Width);
        }

        [Fact]
        public void ArcBallTurnsAHorizontalDragAboutTheVerticalAxis()
        {
            var arcBall = new ArcBall();
            arcBall.SetSize(101, 101);

            // From the centre of the window to its right edge.
            var rotation = arcBall.GetRotation(new Vector3(50, 50, 0), new Vector3(100, 50, 0));
            Assert.Equal(0f, rotation.X, 5);
            Assert.Equal(1f, rotation.Y, 5);
            Assert.Equal(0f, rotation.Z, 5);

            // No movement: no rotation.
            var none = arcBall.GetRotation(new Vector3(20, 30, 0), new Vector3(20, 30, 0));
            Assert.Equal(Quaternion.Identity, none);
        }

        [Fact]
        public void ViewportNormalizesPixelPositions()
        {
            var viewport = new Viewport(new Size(800, 400));

            Assert.Equal(2f, viewport.AspectRatio);
            Assert.Equal(new Vector2(0.5f, 0.25f), viewport.GetNormalizedPosition(400, 100));
        }
    }
}
