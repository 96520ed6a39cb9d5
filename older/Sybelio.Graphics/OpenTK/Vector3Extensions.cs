/*
 * Extension methods that rotate and translate Vector3 values. Each rotation builds an OpenTK
 * Matrix3 from an angle in radians, which is cast from double to float, and multiplies the vector
 * by it.
 */
namespace OpenTK
{
    public static class Vector3Extensions
    {
        public static Vector3 RotateAroundAxis(this Vector3 v, Vector3 axis, Vector3 pivot, double angle)
        {
            // Moves the pivot to the origin, rotates, then moves back. For example, v (2,0,0) with
            // pivot (1,0,0), rotated by pi about Z, becomes (1,0,0), then (-1,0,0), then (0,0,0).
            return (v - pivot).RotateAroundAxis(axis, angle) + pivot;
        }

        public static Vector3 TranslateVector(this Vector3 v, Vector3 direction, double delta)
        {
            // The direction is not normalized, so its length scales the step. For example, v
            // (1,1,1), direction (0,2,0) and delta 1.5 give (1,4,1).
            return v + (direction * (float)delta);
        }

        public static Vector3 RotateAroundAxis(this Vector3 v, Axis axis, double angle)
        {
            switch (axis)
            {
                case Axis.X:
                    return RotateAroundX(v, angle);
                case Axis.Y:
                    return RotateAroundY(v, angle);
                case Axis.Z:
                    return RotateAroundZ(v, angle);
                default:
                    // An Axis value other than X, Y or Z yields the zero vector rather than an
                    // error.
                    return new Vector3();
            }
        }

        public static Vector3 RotateAroundAxis(this Vector3 v, Vector3 axis, double angle)
        {
            return Matrix3.CreateFromAxisAngle(axis, (float)angle) * v;
        }

        public static Vector3 RotateAroundY(this Vector3 v, double angle)
        {
            return Matrix3.CreateRotationY((float)angle) * v;
        }

        public static Vector3 RotateAroundX(this Vector3 v, double angle)
        {
            return Matrix3.CreateRotationX((float)angle) * v;
        }

        public static Vector3 RotateAroundZ(this Vector3 v, double angle)
        {
            return Matrix3.CreateRotationZ((float)angle) * v;
        }

    }
}
