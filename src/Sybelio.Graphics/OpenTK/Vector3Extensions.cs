/*
 * Static helpers that rotate or shift an OpenTK Vector3 and return a new vector. The pivot
 * overload moves the point so the pivot is at the origin, calls the free-axis overload, and then
 * moves it back. The Axis overload passes the call to the matching per-axis method, and each
 * rotation casts its double angle to float.
 */
using OpenTK;

namespace OpenTK
{
    public static class Vector3Extensions
    {
        public static Vector3 RotateAroundAxis(this Vector3 v, Vector3 axis, Vector3 pivot, double angle)
        {
            var nv = v;
            // Moving the pivot to the origin makes the rotation turn about a line through the
            // pivot. For example, v (2,0,0) with pivot (1,0,0) rotates the offset (1,0,0), so the
            // result stays 1 unit from the pivot.
            nv -= pivot;
            nv = nv.RotateAroundAxis(axis, angle);
            nv += pivot;
            return nv;
        }

        public static Vector3 TranslateVector(this Vector3 v, Vector3 direction, double delta)
        {
            // The direction is not normalised, so the distance moved is its length times delta:
            // direction (0,2,0) with delta 3 moves the point 6 units.
            return v + (direction * (float)delta);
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
                default:
                    // An Axis value other than X, Y or Z returns the zero vector instead of
                    // throwing.
                    return default(Vector3);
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
