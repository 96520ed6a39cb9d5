/*
 * Moves and rotates OpenTK vectors. The rotations build an OpenTK Matrix3 from an angle in
 * radians, cast to float, and multiply the vector by it. The pivot overload shifts the vector into
 * pivot-relative space, rotates it, and shifts it back.
 */
using OpenTK;

namespace Connecter.Model
{
    internal static class Vector3Extensions
    {
        public static Vector3 RotateAroundAxis(this Vector3 v, Vector3 axis, Vector3 pivot, double angle)
        {
            // Subtracting the pivot makes the rotation turn around it rather than the origin. v
            // (2,0,0) with pivot (1,0,0) rotates (1,0,0) and adds the pivot back, so the result
            // stays 1 unit from the pivot.
            var res = v;
            res -= pivot;
            res = res.RotateAroundAxis(axis, angle);
            res += pivot;
            return res;
        }

        public static Vector3 TranslateVector(this Vector3 v, Vector3 direction, double delta)
        {
            // The direction is not normalized, so its length scales the move. (0,0,0) moved along
            // (2,0,0) by 1.5 lands at (3,0,0).
            return v + direction * (float) delta;
        }

        public static Vector3 RotateAroundAxis(this Vector3 v, Axis axis, double angle)
        {
            switch (axis)
            {
                case Axis.X:
                    return v.RotateAroundX(angle);
                case Axis.Y:
                    return v.RotateAroundY(angle);
                case Axis.Z:
                    return v.RotateAroundZ(angle);
            }
            // Any Axis value other than X, Y or Z yields the zero vector, not the input.
            return new Vector3();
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
            return Matrix3.CreateRotationX((float) angle) * v;
        }
        public static Vector3 RotateAroundZ(this Vector3 v, double angle)
        {
            return Matrix3.CreateRotationZ((float)angle) * v;
        }
    }
}
