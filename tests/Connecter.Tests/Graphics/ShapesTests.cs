using System.Linq;
using OpenTK;
using Sybelio.OpenGL.Shapes;
using Xunit;

namespace Connecter.Tests.Graphics
{
    /// <summary>
    /// Shape geometry is built without a GL context; only WithVertexBuffer needs one.
    /// </summary>
    public class ShapesTests
    {
        [Fact]
        public void BuiltInShapesGiveTheirLocalBoundingBoxes()
        {
            var cube = new GLCube(1.7f);
            var box = cube.ComputeBoundingBox();
            Assert.Equal(new Vector3(-0.85f), box.Min);
            Assert.Equal(new Vector3(0.85f), box.Max);
            Assert.Equal(cube.Vertices.Count, cube.Indices.Count);

            var sphere = new GLSphere(Matrix4.Identity, 2f, 8);
            Assert.Equal(new Vector3(2f), sphere.ComputeBoundingBox().Max);
            Assert.All(sphere.Vertices, v => Assert.Equal(2f, v.Length, 4));
        }

        [Fact]
        public void GridLiesInThePlaneAcrossItsAxis()
        {
            // 16 units with 0.32-unit cells: 50 cells, 51 lines each way, 2 points per line.
            var floor = GLGridFactory.CreateUniformGrid(OpenTK.Axis.Y, 16f, 0.32f);
            Assert.Equal(51 * 2 * 2, floor.Vertices.Count);
            Assert.All(floor.Vertices, v => Assert.Equal(0f, v.Y));
            Assert.Equal(8f, floor.Vertices.Max(v => v.X), 4);
            Assert.Equal(-8f, floor.Vertices.Min(v => v.Z), 4);

            var upZ = GLGridFactory.CreateUniformGrid(OpenTK.Axis.Z, 2f, 1f);
            Assert.All(upZ.Vertices, v => Assert.Equal(0f, v.Z));
        }
    }
}
