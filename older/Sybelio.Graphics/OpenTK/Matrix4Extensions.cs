/*
 * Applies a Matrix4 to a Vector3 either as a point, with w set to 1 and then dropped without
 * dividing by it, or as a direction that uses only the matrix's extracted rotation.
 */
namespace OpenTK
{
    public static class Matrix4Extensions
    {
        public static Vector3 Transform(this Matrix4 m, Vector3 v)
        {
            return new Vector3(m * new Vector4(v, 1));
        }

        public static Vector3 TransormDirectionOnly(this Matrix4 matrix, Vector3 v)
        {
            return Matrix3.CreateFromQuaternion(matrix.ExtractRotation()) * v;
        }

    }
}
