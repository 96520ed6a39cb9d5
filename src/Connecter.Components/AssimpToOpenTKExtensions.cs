namespace Connecter.Components
{
    using Assimp;
    using OpenTK;
    using OpenTK.Graphics;
    using OpenTK.Graphics.OpenGL;
    using System.Collections.Generic;
    using Quaternion = OpenTK.Quaternion;
    using PrimitiveType = OpenTK.Graphics.OpenGL.PrimitiveType;

    /// <summary>
    /// Various extension and helper methods for converting from Assimp data types to related OpenTK data types.
    /// </summary>
    internal static class AssimpToOpenTKExtensions
    {
        //these methods primarily convert from Assimp's data types to related OpenTK datatypes.

        #region Public Methods

        /// <summary>
        /// Convert from an Assimp matrix to an OpenTK matrix.
        /// </summary>
        /// <param name="mat">The matrix to convert.</param>
        /// <returns>The converted matrix.</returns>
        public static Matrix4 ToOpenTKMatrix(this Assimp.Matrix4x4 mat)
        {
            //take care to transform rows into columns
            return new Matrix4()
            {
                M11 = mat.A1,
                M12 = mat.B1,
                M13 = mat.C1,
                M14 = mat.D1,

                M21 = mat.A2,
                M22 = mat.B2,
                M23 = mat.C2,
                M24 = mat.D2,

                M31 = mat.A3,
                M32 = mat.B3,
                M33 = mat.C3,
                M34 = mat.D3,

                M41 = mat.A4,
                M42 = mat.B4,
                M43 = mat.C4,
                M44 = mat.D4
            };
        }

        /// <summary>
        /// Convert an Assimp quaternion to an OpenTK quaternion.
        /// </summary>
        /// <param name="quat">The quaternion to convert.</param>
        /// <returns>The converted quaternion.</returns>
        public static Quaternion ToOpenTKQuaternion(this Assimp.Quaternion quat)
        {
            // Components are copied by name rather than passed to a constructor, so the result
            // does not depend on either type's argument order. No normalization is applied.
            return new Quaternion()
            {
                X = quat.X,
                Y = quat.Y,
                Z = quat.Z,
                W = quat.W
            };
        }

        /// <summary>
        /// Convert an Assimp Vector3D to an OpenTK Vector3.
        /// </summary>
        /// <param name="vec">The vector to convert.</param>
        /// <returns>The converted vector.</returns>
        public static Vector3 ToOpenTKVector(this Assimp.Vector3D vec)
        {
            return new Vector3(vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// Convert the Assimp Color4D to an OpenTK Color4.
        /// </summary>
        /// <param name="color">The color to convert.</param>
        /// <returns>The converted color.</returns>
        public static Color4 ToOpenTKColor(this Assimp.Color4D color)
        {
            // All four channels must be set before returning, because a struct local is only
            // definitely assigned once every field is.
            Color4 ret;

            ret.R = color.R;
            ret.G = color.G;
            ret.B = color.B;
            ret.A = color.A;

            return ret;
        }

        /// <summary>
        /// Convert the OpenTK Vector3 to an Assimp Vector3D.
        /// </summary>
        /// <param name="vec">The vector to convert.</param>
        /// <returns>The converted vector.</returns>
        public static Vector3D ToAssimpVector(this Vector3 vec)
        {
            // This is the inverse of ToOpenTKVector. Both sides hold floats, so a round trip
            // returns the same values.
            return new Vector3D(vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// Convert the Assimp Vector3D to an OpenTK Vector2 by ignoring the Z component.
        /// </summary>
        /// <param name="vec">The vector to convert.</param>
        /// <returns>The converted vector without the Z-Component.</returns>
        public static Vector2 ToOpenTKVector2(this Assimp.Vector3D vec)
        {
            Vector2 ret;

            // Only X and Y are copied. For example, (0.25, 0.75, 1) becomes (0.25, 0.75).
            ret.X = vec.X;
            ret.Y = vec.Y;

            return ret;
        }

        /// <summary>
        /// Convert a list of Assimp Vector3D to an OpenTK Vector3 list.
        /// </summary>
        /// <param name="list">The vector to convert.</param>
        /// <returns>The converted vector list.</returns>
        public static List<Vector3> ToOpenTKVector3List(this List<Assimp.Vector3D> list)
        {
            List<Vector3> ret = new List<Vector3>();

            // Order and count are kept, so indices into the source list stay valid. An empty list
            // gives an empty list, and a null list throws here.
            foreach (Vector3D vec in list)
                ret.Add(vec.ToOpenTKVector());

            return ret;
        }

        /// <summary>
        /// Convert a list of Assimp Vector3D to an OpenTK Vector2 list. The Z component is ignored.
        /// </summary>
        /// <param name="list">The vector to convert.</param>
        /// <returns>The converted vector list.</returns>
        public static List<Vector2> ToOpenTKVector2List(this List<Assimp.Vector3D> list)
        {
            List<Vector2> ret = new List<Vector2>();

            // Order and count are kept, and each element loses its Z, so index i still pairs with
            // the same source vector.
            foreach (Vector3D vec in list)
                ret.Add(vec.ToOpenTKVector2());

            return ret;
        }

        /// <summary>
        /// Convert an Assimp PrimitiveType to OpenTK's PrimitiveType.
        /// </summary>
        /// <param name="primitiveType">The Assimp PrimitiveType.</param>
        /// <returns>The OpenTK PrimitiveType.</returns>
        public static PrimitiveType GetPrimitiveType(this Assimp.PrimitiveType primitiveType)
        {
            // Anything not tested below, including Triangle and unlisted values, falls back to
            // Triangles. Equality is tested, so a value combining several kinds also maps to
            // Triangles.
            PrimitiveType ret = PrimitiveType.Triangles;

            if (primitiveType == Assimp.PrimitiveType.Line)
                ret = PrimitiveType.Lines;
            else if (primitiveType == Assimp.PrimitiveType.Point)
                ret = PrimitiveType.Points;
            else if (primitiveType == Assimp.PrimitiveType.Polygon)
                ret = PrimitiveType.Polygon;

            return ret;
        }

        #endregion Public Methods
    }
}
