using OpenTK;

// ReSharper disable once CheckNamespace
namespace OpenTK
{
    public static class Matrix4Extensions
    {
        /// <summary>
        /// Transforms a vector by the vector by the given Matrix
        /// </summary>
        /// <param name="m">The Matrix4 transformation</param>
        /// <param name="v">The Vector3 to transform</param>
        /// <returns>The transformed vector</returns>
        public static Vector3 Transform(this Matrix4 m, Vector3 v)
        {
            return new Vector3(new Vector4(v, 1.0f) * m);
        }
        
        /// <summary>
        /// Transforms a vector by the vector by the given Matrix3
        /// </summary>
        /// <param name="m">The Matrix4 transformation</param>
        /// <param name="v">The Vector3 to transform</param>
        /// <returns>The transformed vector</returns>
        public static Vector3 Transform(this Matrix3 m, Vector3 v)
        {
            return v * m;
        }

        /// <summary>
        /// Transforms a vector by the vector by the given Matrix using the column-major notation.
        /// </summary>
        /// <param name="m">The Matrix4 transformation</param>
        /// <param name="v">The Vector3 to transform</param>
        /// <returns>The transformed vector</returns>
        public static Vector3 TransformRightHandedNotation(this Matrix4 m, Vector3 v)
        {
            // Column-vector form: the matrix is on the left, so translation is read from the last
            // column.
            return (new Vector3(m * new Vector4(v, 1.0f)));
        }

        /// <summary>
        /// Transforms the vector by the rotation indicated by the given matrix.
        /// </summary>
        /// <param name="matrix">The matrix encoding the rotation to apply.</param>
        /// <param name="v">The vector to transform normally it represents a direction in 3D space (i.e. 0.0 in the 4th component of the vector).</param>
        /// <returns></returns>
        public static Vector3 TransformDirectionOnly(this Matrix4 matrix, Vector3 v)
        {
            return v * Matrix3.CreateFromQuaternion(matrix.ExtractRotation());
        }

        /// <summary>
        /// Transforms the vector by the rotation indicated by the given matrix, using the column-major notation.
        /// </summary>
        /// <param name="matrix">The matrix encoding the rotation to apply.</param>
        /// <param name="v">The vector to transform normally it represents a direction in 3D space (i.e. 0.0 in the 4th component of the vector).</param>
        /// <returns></returns>
        public static Vector3 TransformDirectionOnlyRightHandedNotation(this Matrix4 matrix, Vector3 v)
        {
            // Rotation with the matrix on the left, for column-vector use.
            return Matrix3.CreateFromQuaternion(matrix.ExtractRotation()) * v;
        }
    }
}
