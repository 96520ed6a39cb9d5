/*
 * Debug helpers that label vectors, bounding boxes and matrix rows and pass them to private
 * DisplayVectorCore overloads. DisplayConstant, DisplayColor and every DisplayVectorCore overload
 * have empty bodies, so these calls produce no output and have no side effects.
 */
using System.Drawing;
using OpenTK;

namespace Sybelio.Graphics
{
    public static class DebugUtils3D
    {
        public static void DisplayConstant(float c, string text = "C:")
        {
        }

        public static void DisplayConstant(double c, string text = "C:")
        {
        }

        public static void DisplayVector(Vector3 v, string text = "")
        {
            DisplayVectorCore(text, v);
        }

        public static void DisplayVector(Vector2 v)
        {
            DisplayVectorCore(string.Empty, v);
        }

        /// <summary>
        /// A box is reported as three labelled vectors, Min, Max and Center, in that order.
        /// </summary>
        public static void DisplayBoundingBox(AxisAlignedBoundingBox box)
        {
            DisplayVectorCore("Min", box.Min);
            DisplayVectorCore("Max", box.Max);
            DisplayVectorCore("Center", box.Center);
        }

        /// <summary>
        /// The matrix is sent one row at a time through the four-float core, labelled X, Y, Z and
        /// then T for the fourth row.
        /// </summary>
        public static void DisplayMatrix(Matrix4 m)
        {
            DisplayVectorCore("X:", m.M11, m.M12, m.M13, m.M13);
            DisplayVectorCore("Y:", m.M21, m.M22, m.M23, m.M23);
            DisplayVectorCore("Z:", m.M31, m.M32, m.M33, m.M33);
            DisplayVectorCore("T:", m.M41, m.M42, m.M43, m.M43);
        }

        public static void DisplayColor(Color c, string message = "")
        {

        }

        private static void DisplayVectorCore(string message, Vector3 v)
        {
        }

        private static void DisplayVectorCore(string message, Vector2 v)
        {
        }

        private static void DisplayVectorCore(string message, float x, float y, float z, float w)
        {
        }
    }
}
