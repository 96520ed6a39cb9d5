/*
 * Converts Assimp import types to OpenTK math, color and OpenGL types through extension methods,
 * plus one conversion from OpenTK back to Assimp. Each conversion builds a new value by copying
 * fields one by one. The matrix conversion swaps rows and columns on the way across. The list
 * helpers convert each element with the single-value methods.
 */
namespace Connecter.Components
{
    using System.Collections.Generic;
    using OpenTK;

    internal static class AssimpToOpenTKExtensions
    {
        /// <summary>
        /// Transposes the matrix: OpenTK element Mrc is read from the Assimp field with letter c
        /// and digit r. For example, M12 = B1 and M21 = A2, so OpenTK row 1 is A1, B1, C1, D1.
        /// </summary>
        public static OpenTK.Matrix4 ToOpenTKMatrix(this Assimp.Matrix4x4 mat)
        {
            return new OpenTK.Matrix4()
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
                M44 = mat.D4,
            };
        }

        /// <summary>
        /// Plain component copy with no normalization or reordering, so W stays the scalar part it
        /// was in Assimp.
        /// </summary>
        public static OpenTK.Quaternion ToOpenTKQuaternion(this Assimp.Quaternion quat)
        {
            return new OpenTK.Quaternion()
            {
                X = quat.X,
                Y = quat.Y,
                Z = quat.Z,
                W = quat.W
            };
        }

        public static OpenTK.Vector3 ToOpenTKVector(this Assimp.Vector3D vec)
        {
            return new OpenTK.Vector3(vec.X, vec.Y, vec.Z);
        }

        public static OpenTK.Graphics.Color4 ToOpenTKColor(this Assimp.Color4D color)
        {
            return new OpenTK.Graphics.Color4()
            {
                R = color.R,
                G = color.G,
                B = color.B,
                A = color.A
            };
        }

        public static Assimp.Vector3D ToAssimpVector(this OpenTK.Vector3 vec)
        {
            return new Assimp.Vector3D(vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// Drops Z and keeps only X and Y.
        /// </summary>
        public static OpenTK.Vector2 ToOpenTKVector2(this Assimp.Vector3D vec)
        {
            return new OpenTK.Vector2()
            {
                X = vec.X,
                Y = vec.Y
            };
        }

        /// <summary>
        /// Builds a new list in input order, so an empty input gives an empty list; a null input
        /// throws as soon as foreach enumerates it.
        /// </summary>
        public static List<OpenTK.Vector3> ToOpenTKVector3List(this List<Assimp.Vector3D> list)
        {
            List<OpenTK.Vector3> list2 = new List<Vector3>();
            foreach (Assimp.Vector3D vector in list)
            {
                list2.Add(vector.ToOpenTKVector());
            }
            return list2;
        }

        public static List<OpenTK.Vector2> ToOpenTKVector2List(this List<Assimp.Vector3D> list)
        {
            List<OpenTK.Vector2> list2 = new List<Vector2>();
            foreach (Assimp.Vector3D vector in list)
            {
                list2.Add(vector.ToOpenTKVector2());
            }
            return list2;
        }

        /// <summary>
        /// Point, Line and Polygon map to their OpenGL counterparts by exact equality. Every other
        /// value falls back to Triangles, including Triangle and any combination of flags.
        /// </summary>
        public static OpenTK.Graphics.OpenGL.BeginMode ToOpenTKBeginMode(this Assimp.PrimitiveType primitiveType)
        {
            OpenTK.Graphics.OpenGL.BeginMode beginMode = OpenTK.Graphics.OpenGL.BeginMode.Triangles;
            if (primitiveType == Assimp.PrimitiveType.Point)
            {
                beginMode = OpenTK.Graphics.OpenGL.BeginMode.Points;
            }
            else if (primitiveType == Assimp.PrimitiveType.Line)
            {
                beginMode = OpenTK.Graphics.OpenGL.BeginMode.Lines;
            }
            else if (primitiveType == Assimp.PrimitiveType.Polygon)
            {
                beginMode = OpenTK.Graphics.OpenGL.BeginMode.Polygon;
            }

            return beginMode;
        }
    }
}
