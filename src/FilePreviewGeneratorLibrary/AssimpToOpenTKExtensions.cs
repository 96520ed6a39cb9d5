/*
 * Converts Assimp matrix, vector and color values into the matching OpenTK types, so that imported
 * scene data can be handed straight to OpenTK GL calls. Each method copies fields one to one, with
 * no scaling or normalization.
 */
using OpenTK;
using OpenTK.Graphics;
using Assimp;

namespace FilePreviewGeneratorLibrary
{
    internal static class AssimpToOpenTKExtensions
    {
        /// <summary>
        /// Entries are copied position for position, row A into row 1 and so on, without
        /// transposing. RecursiveRender transposes the result before passing it to GL.MultMatrix.
        /// </summary>
        public static Matrix4 ToOpenTKMatrix(this Assimp.Matrix4x4 mat)
        {
            return new Matrix4()
            {
                M11 = mat.A1,
                M12 = mat.A2,
                M13 = mat.A3,
                M14 = mat.A4,
                M21 = mat.B1,
                M22 = mat.B2,
                M23 = mat.B3,
                M24 = mat.B4,
                M31 = mat.C1,
                M32 = mat.C2,
                M33 = mat.C3,
                M34 = mat.C4,
                M41 = mat.D1,
                M42 = mat.D2,
                M43 = mat.D3,
                M44 = mat.D4
            };
        }

        public static Vector3 ToOpenTKVector(this Assimp.Vector3D vec)
        {          
            Vector3 v = new Vector3();

            v.X = vec.X;
            v.Y = vec.Y;
            v.Z = vec.Z;

            return v;
        }

        public static Color4 ToOpenTKColor(this Assimp.Color4D color)
        {
            Color4 c = new Color4();

            c.R = color.R;
            c.G = color.G;
            c.B = color.B;
            c.A = color.A;

            return c;
        }
    }
}
