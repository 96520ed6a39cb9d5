using OpenTK;
using Debug = System.Diagnostics.Debug;

namespace Sybelio.OpenGL
{
    internal static class DebugUtils3D
    {
        public static void DisplayConstant(float c, string text = "C:")
        {
#if (DEBUG)
            Debug.WriteLine(text + c);
#endif
        }

        public static void DisplayConstant(double c, string text = "C:")
        {
#if (DEBUG)
            Debug.WriteLine(text + c);
#endif
        }

        public static void DisplayVector(Vector3 v, string text = "")
        {
            DisplayVectorCore(text, v);
        }

        public static void DisplayVector(Vector2 v)
        {
            DisplayVectorCore(string.Empty, v);
        }

        public static void DisplayBoundingBox(AxisAlignedBoundingBox box)
        {
            DisplayVectorCore("Min", box.Min);
            DisplayVectorCore("Max", box.Max);
            DisplayVectorCore("Center", box.Center);
        }

        public static void DisplayMatrix(Matrix4 m)
        {
            DisplayVectorCore("X:", m.M11, m.M12, m.M13, m.M14);
            DisplayVectorCore("Y:", m.M21, m.M22, m.M23, m.M24);
            DisplayVectorCore("Z:", m.M31, m.M32, m.M33, m.M34);
            DisplayVectorCore("T:", m.M41, m.M42, m.M43, m.M44);
        }

        public static void DisplayColor(System.Drawing.Color c, string message = "")
        {
#if (DEBUG)
            Debug.WriteLine(string.Format("{0} R: {1} G: {2} B: {3} A: {4}", message, c.R, c.G, c.B, c.A));
#endif
        }

        #region Private methods

        private static void DisplayVectorCore(string message, Vector3 v)
        {
#if (DEBUG)
            Debug.WriteLine(string.Format("{0} X: " + v.X + " Y: " + v.Y + " Z: " + v.Z, message));
#endif
        }

        private static void DisplayVectorCore(string message, Vector2 v)
        {
#if (DEBUG)
            Debug.WriteLine(string.Format(message + " X: " + v.X + " Y: " + v.Y));
#endif
        }

        private static void DisplayVectorCore(string message, float x, float y, float z, float w)
        {
#if (DEBUG)
            Debug.WriteLine(string.Format(message + " X: " + x + " Y: " + y + " Z: " + z + " W: " + w));
#endif
        }

        #endregion
    }
}
